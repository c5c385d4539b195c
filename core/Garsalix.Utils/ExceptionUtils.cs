using System;
using System.Text;

namespace Garsalix.Utils
{
    public static class ExceptionUtils
    {
        /// <summary>
        /// The type, message and stack of the exception and of each inner exception, outermost
        /// first.
        /// </summary>
        public static string GenerateStackTrace(Exception exception)
        {
            var sb = new StringBuilder();
            for (var current = exception; current != null; current = current.InnerException)
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine("--- Inner exception ---");
                }
                sb.AppendLine(current.GetType().FullName + ": " + current.Message);
                sb.AppendLine(current.StackTrace);
            }
            return sb.ToString();
        }
    }
}
