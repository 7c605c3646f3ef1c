/*
 * Joins two predicate expressions into one lambda, with short-circuit && or ||, so the result is
 * still an expression tree that can be compiled or combined again.
 */
using System;
using System.Linq.Expressions;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    ///     Joins two predicates into one expression that can be compiled and evaluated.
    /// </summary>
    public static class ExpressionExtension
    {
        public static Expression<Predicate<T>> And<T>(this Expression<Predicate<T>> left, Expression<Predicate<T>> right)
        {
            return Combine(left, right, Expression.AndAlso);
        }

        public static Expression<Predicate<T>> Or<T>(this Expression<Predicate<T>> left, Expression<Predicate<T>> right)
        {
            return Combine(left, right, Expression.OrElse);
        }

        private static Expression<Predicate<T>> Combine<T>(Expression<Predicate<T>> left, Expression<Predicate<T>> right,
            Func<Expression, Expression, BinaryExpression> join)
        {
            if (left == null)
            {
                throw new ArgumentNullException(nameof(left));
            }
            // The right predicate's body is not rewritten; it is invoked with the left's
            // parameter. So And(c => c.A, c => c.B) becomes c => c.A && Invoke(right, c).
            return Expression.Lambda<Predicate<T>>(join(left.Body, Expression.Invoke(right, left.Parameters)), left.Parameters);
        }
    }
}
