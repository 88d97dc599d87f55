/*
 * Reads an RCPP communication log and shows a reformatted copy of it in a TextViewer. A line
 * starting with a dash-separated date keeps its timestamp, and send, recv, tout and rst entries
 * have their dotted header decoded by ParseRcppHeader. Every other line is copied unchanged.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Logging;

//----------------------------------
public class LogConverter
{
    #region Functions

    public static void OpenRcppLog(string file)
    {
        if (!File.Exists(file))
            return;

        TextReader tr = null;
        try
        {
            // FileShare.ReadWrite lets the file open even while another writer still holds it.
            tr = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        }
        catch (Exception ex)
        {
            TopMostMessageBox.Show(ex.Message, "Open log file", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }
        StringWriter sw = new StringWriter(); // buffer for TextViewer
        bool isNewLine = false;
        try
        {
        string line = tr.ReadLine();
        while (line != null)
        {
            isNewLine = false;
            // Only the first 10 characters are checked as a date, and a line of 23 characters or
            // fewer counts as a continuation line.
            if (line.Length > 23)   // DATE + TIME + " "
            {
                string[] dateArr = line.Substring(0, 10).Split("-".ToCharArray());
                if (dateArr != null && dateArr.Length == 3 && dateArr[0].Length == 4 && dateArr[1].Length == 2 && dateArr[2].Length == 2)
                {
                    // is new line
                    isNewLine = true;
                    sw.Write(line.Substring(0, 24) + " ");
                }
            }
            if (isNewLine)
            {
                // A dated line of 24 to 29 characters writes only its timestamp with no newline,
                // so the next line's text joins it.
                if (line.Length > 29)   // DATE + TIME + " x..." to ".." + separator
                {
                    string rcppType = line.Substring(24, 4);
                    // " rst" keeps its leading space so that it fills the four-character field.
                    if (rcppType == "send" || rcppType == "recv" || rcppType == "tout" || rcppType == " rst")
                    {
                        sw.Write(rcppType + "  " + ParseRcppHeader(line) + "\n");
                    }
                    else
                    {
                        // communication
                        sw.Write(line.Substring(24) + "\n");
                    }
                }
            }
            else
            {
                // rest of the line (for example device error)
                sw.Write(line + "\n");
            }
            line = tr.ReadLine();
        }
        }
        finally
        {
            tr.Close();
        }
        TextViewer tv = new TextViewer(sw.ToString(), 4, false, false);
        sw.Close();
        tv.Width = 1000;
        tv.Height = 500;
        tv.Text = file;
        tv.Show();
    }

    //----------------------------------

    private static string ParseRcppHeader(string line)
    {
        // Lines under 65 characters are returned whole. Characters 29 to 63 must split into four
        // dot-separated fields, otherwise an empty string is returned.
        if (line.Length < 65)
            return line;
        string[] arr = line.Substring(29, 35).Split(".".ToCharArray());
        if (arr == null || arr.Length != 4)
            return "";
        // The opcode field is upper-cased and followed by "n". Characters 2-3 of field 3 follow it
        // with a leading zero dropped, so "05" appends "5" and "12" appends "12".
        StringBuilder msg = new StringBuilder(arr[0].ToUpper() + "n");
        if (arr[3].Substring(2, 1) == "0")
            msg.Append(arr[3].Substring(3, 1));
        else
            msg.Append(arr[3].Substring(2, 2));
        string op = RcppOpCodeTranslator.GetFromXmlString("rcpp:" + arr[0].ToUpper());
        if (op.Length > 0)
            msg.Append("  " + op);
        int error = 0;
        int length = 0;
        // Characters 4-7 of field 3 are the hex payload length, so "0004" gives 4. If parsing
        // fails, the length stays 0 and no value is shown.
        try { length = Convert.ToInt32(arr[3].Substring(4, 4), 16); }
        catch { }
        string chr = "";
        int valueIndex = line.LastIndexOf(": ");
        if (valueIndex > 0)
            chr = line.Substring(valueIndex + 2);       // 2 = ": "
        // The second character of field 1 picks the packet kind: 0 is a request, 1 a reply, 2 a
        // message, and 3 or f an error. Any other character adds nothing.
        switch (arr[1].Substring(1, 1))
        {
            case "0":
                msg.Append("  Request");
                if (length > 0)
                    msg.Append("  Value: " + chr);
                break;
            case "1":
                msg.Append("  Reply");
                if (length > 0)
                    msg.Append("  Value: " + chr);
                break;
            case "2":
                msg.Append("  Message");
                if (length > 0)
                    msg.Append("  Value: " + chr);
                break;
            case "3":
            case "f":
                msg.Append("  Error");
                try { error = Convert.ToInt32(chr, 16); }
                catch { }
                // The error code is the hex text after the last ": ". For "f" it is ORed with 256
                // before lookup, so 0x05 becomes 261.
                if (error > 0)
                {
                    if (arr[1].Substring(1, 1) == "3")
                        msg.Append("  " + RcppDevice.GetErrorString(error, 0));
                    else if (arr[1].Substring(1, 1) == "f")
                        msg.Append("  " + RcppDevice.GetErrorString(256 | error, 0));
                }
                break;
        }
        return msg.ToString();
    }

    #endregion
}
