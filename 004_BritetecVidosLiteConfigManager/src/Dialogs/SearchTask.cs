/*
 * Runs searches in a RichTextBox with the shared SearchOptions and owns at most one search dialog,
 * created on Ctrl+F and dropped when it closes. Find keeps its position in m_searchStart and
 * m_searchEnd between calls, so repeated Find or F3 presses walk through successive matches.
 */
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
  public class SearchTask
  {
    private string tr(string text)
    {
      return Translator.Translate("SearchTask", text);
    }

    private SearchDialog m_searchDialog;
    private SearchOptions m_searchOptions = new SearchOptions();
    private RichTextBox m_richTextBox;
    /// <summary>
    /// Start offset for downward searches; moves past each hit.
    /// </summary>
    private int m_searchStart;
    private int m_findIndexToText;
    private string m_lastPattern;
    /// <summary>
    /// Upper bound for reverse searches; -1 means the end of the text, and each reverse hit lowers
    /// it to that hit's start.
    /// </summary>
    private int m_searchEnd = -1;

    public SearchTask(RichTextBox richTextBox, SearchOptions so)
    {
      m_richTextBox = richTextBox;
      m_searchOptions = so;
    }

    public void Find()
    {
      if( m_richTextBox == null )
        return;
      if( m_richTextBox.TextLength == 0 )
        return;

      string searchPattern = m_searchOptions.Pattern;
      if( searchPattern != m_lastPattern )
      {
        m_lastPattern = searchPattern;
        m_searchStart = 0;
        m_searchEnd = -1;
      }
      if( m_searchStart > m_richTextBox.TextLength )
        m_searchStart = 0;
      if( m_searchEnd > m_richTextBox.TextLength )
        m_searchEnd = -1;

      RichTextBoxFinds searchOptions = RichTextBoxFinds.None;

      if( m_searchOptions.MatchCase )
        searchOptions = RichTextBoxFinds.MatchCase;

      if( m_searchOptions.MatchWholeWordOnly )
        searchOptions |= RichTextBoxFinds.WholeWord;

      // Reverse searches always start at 0 and rely on m_searchEnd alone; e.g. searching "abcabc"
      // for "abc" first finds 3, then end 3 limits the next search to find 0.
      if( m_searchOptions.DirectionDown == false )
      {
        searchOptions |= RichTextBoxFinds.Reverse;
        m_searchStart = 0;
      }
      else
        m_searchEnd = -1;

      // RichTextBox.Find selects the match and returns its start, or -1 when there is none; any
      // exception ends the call with no message. Down example: "abcabc" yields 0, then 3, after
      // which start 6 leaves no match.
      if( (searchPattern.Length > 0) && (m_searchStart >= 0) )
      {
        int findIndex = -1;
        try
        {
          findIndex = m_richTextBox.Find( searchPattern, m_searchStart, m_searchEnd, searchOptions );
        }
        catch
        {
          return;
        }
        if( findIndex >= 0 )
        {
          m_findIndexToText = findIndex;
          // Mono's RichTextBox.Find returns the match without selecting it
          m_richTextBox.Select( findIndex, searchPattern.Length );
          m_richTextBox.ScrollToCaret();
        }
        if( findIndex >= 0 )
        {
          if( m_searchOptions.DirectionDown )
            m_searchStart = findIndex + searchPattern.Length;
          else
            m_searchEnd = findIndex;
          m_richTextBox.ScrollToCaret();
        }
        else
        {
          m_searchStart = 0;
          m_searchEnd = -1;
          TopMostMessageBox.Show( tr("Search string not found."), tr("Find"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
        }
      }
    }

    public void ShowSearchDialog()
    {
      if( m_searchDialog == null )
      {
        m_searchDialog = new SearchDialog( m_searchOptions );
        m_searchDialog.find += new SearchDialog.FindEvent( Find );
        m_searchDialog.FormClosed += new System.Windows.Forms.FormClosedEventHandler( m_searchDialog_FormClosed );
      }
      m_searchDialog.Show();
    }

    /// <summary>
    /// Unhooks both handlers before disposing and clears the field, so the next Ctrl+F builds a
    /// fresh dialog, which reloads the history from the config.
    /// </summary>
    public void KillSearchDialog()
    {
      if( m_searchDialog == null )
        return;
      m_searchDialog.find -= new SearchDialog.FindEvent( Find );
      m_searchDialog.FormClosed -= new System.Windows.Forms.FormClosedEventHandler( m_searchDialog_FormClosed );
      m_searchDialog.Dispose();
      m_searchDialog = null;
    }

    private void m_searchDialog_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
    {
      KillSearchDialog();
    }


    // ueber Ctrl+F (Suchen) und F3 (Weitersuchen)
    public void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      switch( e.KeyCode )
      {
        case Keys.F :
          // Exactly Ctrl is required, so Ctrl+Shift+F does nothing; F3 below fires with any
          // modifiers.
          if( e.Modifiers != Keys.Control )
            return;
          ShowSearchDialog();
          break;

        case Keys.F3:
          Find();
          break;
      }
    }


  }
}
