/*
 * Builds the help page as an HTML string from a resource template and shows it in the embedded
 * WebBrowser, whose history the Back and Forward buttons step through. The constructor calls
 * FormatViewHelp, which splits the template at a line starting with '§' into heading lines and
 * '|'-separated table rows. It passes the headings and row labels through Filter and expands the
 * brace placeholders in each row's text. FormatOneColumnHelp repeats the same steps, and
 * FormatHelpContents returns a fixed page of links.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// This form provides some help about using this program.
///
/// Help contents are structured as an html table with:
///   The lines before the "§" marker being the title of the table.
///   Places like {N} in the input are replaced with the program name, i.e.: Families.
///   Segments of the body contents enclosed in brackets {} are interpreted:
///     {:key} is blue and displayed without the brackets.
///     {#key} is displayed without the brackets, intended for menus.
///     {=filename} displays an image located in the Icons directory.
///   Fields are separated by "|" characters.
/// </summary>
namespace FamiliesSync
{
  public partial class FormHelp : System.Windows.Forms.Form
  {
    public FormHelp()
    {
      InitializeComponent();
      this.Text = string.Format("{0} Help", Form1.AppName);
      string html = FormatViewHelp("Family Files View", "Help_FamilyFilesView");
      // The page is also saved to familyfilesview.htm in the current directory, where it can be written.
      try
      {
        // Only UnauthorizedAccessException is swallowed; any other failure to write the file
        // propagates out of the constructor.
        File.WriteAllText("familyfilesview.htm", html);
      }
      catch (UnauthorizedAccessException)
      {
      }
      // DocumentText loads the page straight from the string, so the display does not depend on
      // the file written above.
      this.webBrowser1.DocumentText = html;
    }

    private void toolStripButtonBack_Click(object sender, EventArgs e)
    {
      if (this.webBrowser1.CanGoBack)
        this.webBrowser1.GoBack();
    }

    private void toolStripButtonForward_Click(object sender, EventArgs e)
    {
      if (this.webBrowser1.CanGoForward)
        this.webBrowser1.GoForward();
    }
    /// <summary>
    /// Returns a complete HTML document: the lines before the marker become one heading cell
    /// spanning both columns, and each row with at least two '|' fields and a non-empty filtered
    /// label becomes a bold label cell plus a text cell; fields after the second are ignored.
    /// </summary>
    private string FormatViewHelp(string title, string helpKey)
    {
      string htmTmplt = SR.GetString(helpKey);
      string[] lines = new string[] { };
      string table = "";
      int p = 0;
      // The marker counts only at the very start of the template or right after a newline; a '§'
      // inside a line is passed over by advancing p. For "Title\n§A|B", p is 6 and the character
      // before it is '\n', so the heading lines are "Title" and the table is "A|B". With no
      // qualifying marker the whole template becomes heading lines and the table stays empty.
      while (true)
      {
        p = htmTmplt.IndexOf('§', p);
        if (p < 0)
        {
          lines = htmTmplt.Split(new char[] { '\n' });
          break;
        }
        else if (p == 0 || htmTmplt[p - 1] == '\n')
        {
          // p - 1 drops the newline before the marker; Math.Max keeps the length at 0 when the
          // marker is the first character.
          lines = htmTmplt.Substring(0, Math.Max(p - 1, 0)).Split(new char[] { '\n' });
          table = htmTmplt.Substring(p + 1).Trim();
          break;
        }
        p++;
      }
      StringBuilder sb = new StringBuilder();
      // Heading lines that filter to an empty string are left out of the heading cell.
      foreach (var line in lines)
      {
        var heading = Filter(line);
        if (heading.Length > 0)
          sb.AppendLine(heading);
      }
      string heading1 = sb.ToString();
      sb.Length = 0;
      sb.AppendLine("<!DOCTYPE html><html><head>");
      sb.AppendLine("<meta content=\"text/html; charset=UTF-8\"); http-equiv=\"content-type\">");
      sb.AppendLine("<style type=\"text/css\">");
      sb.AppendLine("th {font-weight: normal; text-align:left; padding: 10px 5px 10px 5px; border: 2px solid gray; background: #e8f0f0; }");
      sb.AppendLine("td {vertical-align: baseline; padding: 2px 2px 2px 5px; background: #f4f6f6; }");
      sb.AppendLine("</style>");
      sb.AppendLine(string.Format("<title>{0}</title>", title));
      sb.AppendLine("</head><body>");
      sb.AppendLine("<table style=\"width:100%; font-family:verdana; font-size:medium; border:1px; table-layout:fixed; \">");
      sb.AppendLine("<tbody><tr><th style=\"width: 100%;\" colspan=\"2\">");
      sb.AppendLine(heading1);
      sb.AppendLine("</th></tr>");
      // An empty table splits into a single empty row, which the field-count check then skips.
      var rows = table.Split(new char[] { '\n' });
      foreach (string row in rows)
      {
        var fields = row.Split('|');
        if (fields.Length < 2)
          continue;
        heading1 = Filter(fields[0].Trim());
        if (heading1.Length == 0)
          continue;
        sb.AppendLine(string.Format("<tr><td><strong>{0}</strong></td>", heading1));
        string rowText = fields[1].Trim();
        // {N} becomes the literal word Families here, while the window title uses Form1.AppName.
        rowText = rowText.Replace("{N}", "Families");
        // The text between "{:" and the next "}" is a resource key, looked up with SR.GetString
        // and wrapped in a blue span. For "Open {:K} now", p1 is 5, p2 is 8, the key is "K" and
        // the tail is " now". Each pass replaces the first occurrence until none is left, and a
        // closing brace must follow every marker.
        while (rowText.Contains("{:"))
        {
          int p1 = rowText.IndexOf("{:");
          int p2 = p1 + rowText.Substring(p1).IndexOf("}");
          string a = rowText.Substring(0, p1);
          string b = rowText.Substring(p1 + 2, p2 - p1 - 2);
          string c = rowText.Substring(p2 + 1);
          rowText = string.Format("{0}<span  style=\"color: rgb(46, 145, 254);\">{1}</span>{2}", a, SR.GetString(b), c);
        }
        // Same key lookup as above, but the looked-up text is inserted inline without any styling.
        while (rowText.Contains("{#"))
        {
          int p1 = rowText.IndexOf("{#");
          int p2 = p1 + rowText.Substring(p1).IndexOf("}");
          string a = rowText.Substring(0, p1);
          string b = rowText.Substring(p1 + 2, p2 - p1 - 2);
          string c = rowText.Substring(p2 + 1);
          rowText = string.Format("{0}{1}{2}", a, SR.GetString(b), c);
        }
        // The name inside the braces is not looked up; it becomes an img source path under the
        // Icons folder beside the executable, drawn at 20 by 20 pixels.
        while (rowText.Contains("{="))
        {
          //  {=Icon.png}
          int p1 = rowText.IndexOf("{=");
          int p2 = p1 + rowText.Substring(p1).IndexOf("}");
          string a = rowText.Substring(0, p1);
          string b = rowText.Substring(p1 + 2, p2 - p1 - 2);
          string c = rowText.Substring(p2 + 1);
          string iconPath = Application.StartupPath;
          iconPath = Path.Combine(iconPath, "Icons");
          iconPath = Path.Combine(iconPath, b);
          rowText = string.Format("{0}<img  style=\"width: 20px; height: 20px; vertical-align: middle;\" src=\"{1}\">{2}", a, iconPath, c);
        }

        sb.AppendLine(string.Format("<td>{0}</td></tr>", rowText));
      }
      sb.AppendLine("</tbody></table><p><br></p></body></html>");
      return sb.ToString();
    }
    /// <summary>
    /// Builds a fixed page of three links with relative hrefs and an empty style block, with no
    /// table or template.
    /// </summary>
    private string FormatHelpContents()
    {
      var sb = new System.Text.StringBuilder();
      sb.AppendLine("<!DOCTYPE html><html><head>");
      sb.AppendLine("<meta content=\"text/html; charset=UTF-8\"); http-equiv=\"content-type\">");
      sb.AppendLine("<style type=\"text/css\">");

      sb.AppendLine("</style>");
      sb.AppendLine("</head><body>");
      sb.AppendLine("<p><a href=\"Another\">Another</a></p>");
      sb.AppendLine("<p><a href=\"Introduction\">Introduction</a></p>");
      sb.AppendLine("<p><a href=\"GettingStarted\">Getting Started</a></p>");
      sb.AppendLine("<p><br></p></body></html>");
      return sb.ToString();

    }
    /// <summary>
    /// Produces the same output as FormatViewHelp from the same template format, step for step.
    /// </summary>
    private string FormatOneColumnHelp(string title, string helpKey)
    {
      string htmTmplt = SR.GetString(helpKey);
      string[] lines= new string[] { };
      string table= "";
      int p = 0;
      while (true)
      {
        p = htmTmplt.IndexOf('§', p);
        if (p < 0)
        {
          lines = htmTmplt.Split(new char[] { '\n' });
          break;
        }
        else if (p == 0 || htmTmplt[p-1] == '\n')
        {
          lines = htmTmplt.Substring(0, Math.Max(p - 1, 0)).Split(new char[] { '\n' });
          table = htmTmplt.Substring(p + 1).Trim();
          break;
        }
        p++;
      }
      StringBuilder sb = new StringBuilder();
      foreach (var line in lines)
      {
        var heading = Filter(line);
        if (heading.Length > 0)
          sb.AppendLine(heading);
      }
      string heading1 = sb.ToString();
      sb.Length = 0;
      sb.AppendLine("<!DOCTYPE html><html><head>");
      sb.AppendLine("<meta content=\"text/html; charset=UTF-8\"); http-equiv=\"content-type\">");
      sb.AppendLine("<style type=\"text/css\">");
      sb.AppendLine("th {font-weight: normal; text-align:left; padding: 10px 5px 10px 5px; border: 2px solid gray; background: #e8f0f0; }");
      sb.AppendLine("td {vertical-align: baseline; padding: 2px 2px 2px 5px; background: #f4f6f6; }");
      sb.AppendLine("</style>");
      sb.AppendLine(string.Format("<title>{0}</title>", title));
      sb.AppendLine("</head><body>");
      sb.AppendLine("<table style=\"width:100%; font-family:verdana; font-size:medium; border:1px; table-layout:fixed; \">");
      sb.AppendLine("<tbody><tr><th style=\"width: 100%;\" colspan=\"2\">");
      sb.AppendLine(heading1);
      sb.AppendLine("</th></tr>");
      var rows = table.Split(new char[] { '\n' });
      foreach (string row in rows)
      {
        var fields = row.Split('|');
        if (fields.Length < 2)
          continue;
        heading1 = Filter(fields[0].Trim());
        if (heading1.Length == 0)
          continue;
        sb.AppendLine(string.Format("<tr><td><strong>{0}</strong></td>", heading1));
        string rowText = fields[1].Trim();
        rowText = rowText.Replace("{N}", "Families");
        while (rowText.Contains("{:"))
        {
          //  {:text}
          int p1 = rowText.IndexOf("{:");
          int p2 = p1 + rowText.Substring(p1).IndexOf("}");
          string a = rowText.Substring(0, p1);
          string b = rowText.Substring(p1+2, p2-p1-2);
          string c = rowText.Substring(p2 + 1);
          rowText = string.Format("{0}<span  style=\"color: rgb(46, 145, 254);\">{1}</span>{2}", a, SR.GetString(b), c);
        }
        while (rowText.Contains("{#"))
        {
          //  {key}
          int p1 = rowText.IndexOf("{#");
          int p2 = p1 + rowText.Substring(p1).IndexOf("}");
          string a = rowText.Substring(0, p1);
          string b = rowText.Substring(p1 + 2, p2 - p1 - 2);
          string c = rowText.Substring(p2 + 1);
          rowText = string.Format("{0}{1}{2}", a, SR.GetString(b), c);
        }
        while (rowText.Contains("{="))
        {
          //  {=Icon.png}
          int p1 = rowText.IndexOf("{=");
          int p2 = p1 + rowText.Substring(p1).IndexOf("}");
          string a = rowText.Substring(0, p1);
          string b = rowText.Substring(p1 + 2, p2 - p1 - 2);
          string c = rowText.Substring(p2 + 1);
          string iconPath = Application.StartupPath;
          iconPath = Path.Combine(iconPath, "Icons");
          iconPath = Path.Combine(iconPath, b);
          rowText = string.Format("{0}<img  style=\"width: 20px; height: 20px; vertical-align: middle;\" src=\"{1}\">{2}", a, iconPath, c);
        }

        sb.AppendLine(string.Format("<td>{0}</td></tr>", rowText));
      }
      sb.AppendLine("</tbody></table><p><br></p></body></html>");
      return sb.ToString();
    }
    /// <summary>
    /// Lines starting with '&lt;' pass through untouched as HTML, so any {N} or '¬' in them is
    /// kept. Other text has {N} and {n} replaced; then, if it contains '¬', only the part between
    /// the first and second '¬' is returned, so "x¬Menu¬y" gives "Menu" and "a¬b" gives "b". Text
    /// without '¬' is returned whole.
    /// </summary>
    private string Filter (string text)
    {
      if (text.StartsWith("<"))
        return text;
      text = text.Replace("{N}", "Families");
      text = text.Replace("{n}", "families");
      var ss = text.Split(new char[] { '¬' });
      if (ss.Length < 2)
        return text;
      return ss[1];
    }
  }
}
