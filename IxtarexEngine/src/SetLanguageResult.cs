/*
 * Outcome of a language change: success, failure, or the same language.
 */
namespace Ixtarex.Engine
{
    public enum SetLanguageResult
    {
        Success,
        Failed,
        SameLanguage
    }
}
