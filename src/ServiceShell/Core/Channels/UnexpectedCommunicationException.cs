using System;

namespace Torritix.Obviria.ServiceShell.Core.Channels
{
    /// <summary>
    ///     The other side of a channel ended the communication, as when the user closes the UI.
    /// </summary>
    public class UnexpectedCommunicationException : Exception
    {
    }
}
