/*
 * Stand-in for AvalonEdit, which the package registry here does not serve. It holds only the members
 * that MelraTix uses: TextEditor is a plain multi-line text box. It draws no line numbers and no
 * syntax colours; ShowLineNumbers, LineNumbersForeground and SyntaxHighlighting are kept as set.
 */
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

#nullable enable
namespace ICSharpCode.AvalonEdit
{
  public class TextEditor : TextBox
  {
    public TextEditor()
    {
      this.AcceptsReturn = true;
      this.AcceptsTab = true;
      this.Document = new TextDocument(this);
    }

    public TextDocument Document { get; }

    public bool ShowLineNumbers { get; set; }

    public Brush? LineNumbersForeground { get; set; }

    public IHighlightingDefinition? SyntaxHighlighting { get; set; }
  }
}

namespace ICSharpCode.AvalonEdit.Document
{
  /// <summary>The editor's own text, seen as a document.</summary>
  public sealed class TextDocument
  {
    private readonly TextBox owner;

    internal TextDocument(TextBox owner) => this.owner = owner;

    public int TextLength => this.owner.Text.Length;

    public string Text
    {
      get => this.owner.Text;
      set => this.owner.Text = value;
    }
  }
}

namespace ICSharpCode.AvalonEdit.Highlighting
{
  public interface IHighlightingDefinition
  {
    string Name { get; }
  }

  /// <summary>Gives a definition carrying the asked name; it holds no colouring rules.</summary>
  public sealed class HighlightingManager
  {
    public static HighlightingManager Instance { get; } = new HighlightingManager();

    public IHighlightingDefinition GetDefinition(string name) => new NamedDefinition(name);

    private sealed record NamedDefinition(string Name) : IHighlightingDefinition;
  }
}
