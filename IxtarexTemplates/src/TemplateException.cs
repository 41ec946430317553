using System;

namespace Ixtarex.Templates
{
    /// <summary>
    /// Thrown for malformed templates: name conflicts, unreadable files, unknown types or members.
    /// </summary>
    public class TemplateException : Exception
    {
        public TemplateException(string message) : base(message) { }

        public TemplateException(string message, Exception innerException) : base(message, innerException) { }
    }
}
