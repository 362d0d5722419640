using System;

namespace libEmal.Reporting
{
    public enum Severity
    {
        Warning, Fatal
    }

    /// <summary>
    /// The errors the interpreter raises; a script sees the name and the detail.
    /// </summary>
    public enum Error
    {
        UndefinedBuiltinMethod, UndefinedVariable, UndefinedType, DuplicateType, InvalidConversion,
        InvalidOperation, SyntaxError, ModuleNotFound, EmptySlot
    }

    public class ExecutionProblem : Exception
    {
        public readonly Severity severity;
        public readonly Error error;

        public ExecutionProblem(Severity severity, Error error, string detail = null)
            : base(detail == null ? error.ToString() : error + ": " + detail)
        {
            this.severity = severity;
            this.error = error;
        }
    }
}
