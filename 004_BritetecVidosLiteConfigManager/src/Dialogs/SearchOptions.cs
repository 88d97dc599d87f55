/*
 * Holds the search settings as public fields that the dialog and the search helper read and write
 * in place; the defaults are an empty pattern, case-insensitive, partial words allowed and
 * searching down.
 */
namespace Britetec.VidosLite.ConfigManager.Dialogs
{
  public class SearchOptions
  {
    public string Pattern = "";
    public bool MatchCase = false;
    public bool MatchWholeWordOnly = false;
    public bool DirectionDown = true;

    public SearchOptions()
    {
    }

    public SearchOptions( string pattern,
                           bool matchCase,
                           bool matchWholeWordOnly,
                           bool directionDown )
    {
      Pattern = pattern;
      MatchCase = matchCase;
      MatchWholeWordOnly = matchWholeWordOnly;
      DirectionDown = directionDown;
    }
  }
}
