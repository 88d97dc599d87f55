/*
 * Replacement for Ical.Net's EvaluationOptions (see Ical.Net.csproj): the expansion takes no options.
 */
namespace Ical.Net.Evaluation
{
    public class EvaluationOptions
    {
    }
}
