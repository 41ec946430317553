/*
 * A string transformation rule: ApplyRule takes text and returns a transformed string.
 */
namespace Ixtarex.Engine
{
    public interface IGramticalRule
    {
        string ApplyRule(string str);
    }
}
