using System;

namespace ZentaFen
{
    /// <summary>
    /// Thrown for a project status change that is not allowed (see ProjectStatusManager.validateTransition)
    /// </summary>
    public class InvalidStatusTransitionException : Exception
    {
        public InvalidStatusTransitionException(string message) : base(message)
        {
        }
    }
}
