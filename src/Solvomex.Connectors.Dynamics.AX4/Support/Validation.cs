namespace Solvomex.Connectors.Dynamics.AX4.Support
{
    #region Using References

    using System;

    #endregion

    /// <summary>
    /// Utility to check assertions
    /// </summary>
    internal class Validation
    {
        /// <summary>
        /// Assert that a condition holds
        /// </summary>
        /// <param name="condition">The condition to check</param>
        /// <param name="message">A message if the condition does not hold</param>
        public static void Assert(bool condition, string message)
        {
            // A false condition always throws a plain Exception carrying the message; callers
            // cannot catch a narrower exception type.
            if (!condition)
            {
                throw new Exception(message);
            }
        }
    }
}
