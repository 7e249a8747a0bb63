/*
 * Code-behind for the editor's main window and its about dialog. The folder tree, the open dialog
 * and the save dialogs each hand a file path to the editor. currentFilePath then decides whether
 * Save writes in place or falls back to Save As. The file extension picks a dropdown entry, and
 * that entry's selection-change handler swaps the AvalonEdit highlighting. Outcomes go to the
 * status line through SetStatus, failures appear in message boxes instead of propagating, and both
 * windows download a logo asynchronously and collapse the image if that fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ICSharpCode.AvalonEdit.Highlighting;
using Microsoft.Win32;

#nullable enable
namespace Editor
{
  public sealed partial class MainWindow : Window
  {
    /// <summary>
    /// Null at startup and after New, which sends Save to Save As. It is only assigned after a read
    /// or write has succeeded.
    /// </summary>
    private string? currentFilePath;
    private string? currentFolderPath;
    /// <summary>
    /// One client shared by every logo request from this class, rather than one per request.
    /// </summary>
    private static readonly HttpClient httpClient = new HttpClient();

    public MainWindow()
    {
      // Must run first, because it creates the named controls (editor, languageSelector,
      // statusText, logoImage) that the following calls use.
      this.InitializeComponent();
      // Setting the selection inside raises SelectionChanged, so C# highlighting is already active
      // before any file is opened.
      this.LoadLanguages();
      this.ApplyEditorColors();
      // The async void method returns at its first await, so the window appears before the logo
      // arrives.
      this.LoadLogo();
    }

    /// <summary>Sprachen für die Syntaxhervorhebung im Dropdown laden.</summary>
    private void LoadLanguages()
    {
      // Each tuple pairs the text shown in the dropdown with the name looked up in AvalonEdit's
      // highlighting registry. A null definition marks the entry that turns highlighting off.
      foreach ((string name, string? definition) in new (string, string?)[]
      {
        ("Plain Text", null), 
        ("C#", "C#"), 
        ("C/C++ Header", "C/C++ Header"), 
        ("HTML", "HTML"), 
        ("CSS", "CSS"), 
        ("JavaScript", "JavaScript"), 
        ("JSON", "JSON"), 
        ("XML", "XML"), 
        ("Markdown", "Markdown")
      })
        this.languageSelector.Items.Add(new HighlightItem(name, definition));
      // Index 1 is the C# entry, so C# is the default language.
      this.languageSelector.SelectedIndex = 1;
    }

    /// <summary>Editor-Farben: Zeilennummern goldgelb, Text cremegelb, Hintergrund kaffeebraun.</summary>
    private void ApplyEditorColors()
    {
      this.editor.LineNumbersForeground = new SolidColorBrush(Color.FromRgb(196, 149, 46));
      this.editor.Foreground = new SolidColorBrush(Color.FromRgb(245, 230, 200));
      this.editor.Background = new SolidColorBrush(Color.FromRgb(13, 10, 8));
    }

    private void LanguageSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // SelectedItem can be null while the item list changes, so the handler then returns without
      // touching the editor.
      if (!(this.languageSelector.SelectedItem is HighlightItem selectedItem))
        return;
      if (string.IsNullOrEmpty(selectedItem.Definition))
      {
        // Null removes all highlighting. The status line is not updated in this branch.
        this.editor.SyntaxHighlighting = null;
      }
      else
      {
        // The name must match one registered with HighlightingManager, and the same strings are
        // used in LoadLanguages and SelectLanguageForExtension.
        this.editor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinition(selectedItem.Definition);
        this.SetStatus("Neu (" + selectedItem.Name + ")");
      }
    }

    private void NewButton_Click(object sender, RoutedEventArgs e)
    {
      // The prompt only appears when there is text to lose, so an empty editor is reset silently.
      // Any answer but Yes cancels.
      if (this.editor.Document.TextLength > 0 && MessageBox.Show("Aktuellen Inhalt verwerfen und neu beginnen?", "MelraTix", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
        return;
      this.editor.Document.Text = string.Empty;
      // Clearing the path makes the next Save open the Save As dialog instead of overwriting the
      // previous file. The language selection is left unchanged.
      this.currentFilePath = null;
      this.SetStatus("Neue Datei erstellt.");
    }

    private void OpenButton_Click(object sender, RoutedEventArgs e)
    {
      OpenFileDialog dialog = new OpenFileDialog();
      // The filter is a pipe-separated list of label and pattern pairs, and the first pair is
      // selected by default.
      dialog.Filter = "Alle Dateien|*.*|Textdateien|*.txt|C#|*.cs|C/C++|*.h;*.c;*.cpp;*.hpp|HTML|*.html|JavaScript|*.js;*.ts;*.jsx;*.tsx|JSON|*.json|XML|*.xml|Markdown|*.md|CSS|*.css";
      // ShowDialog returns bool?, so both a cancelled dialog (false) and null count as cancel.
      if (!dialog.ShowDialog().GetValueOrDefault())
        return;
      try
      {
        // The file is read before anything is assigned, so if the read throws, the editor text,
        // path and language all stay as they were.
        this.editor.Text = File.ReadAllText(dialog.FileName);
        this.currentFilePath = dialog.FileName;
        // For example, C:\src\Main.CS yields ".CS", which selects the C# entry.
        this.SelectLanguageForExtension(Path.GetExtension(dialog.FileName));
        this.SetStatus("Geöffnet: " + dialog.FileName);
      }
      catch (Exception ex)
      {
        MessageBox.Show("Öffnen fehlgeschlagen: " + ex.Message, "MelraTix", MessageBoxButton.OK, MessageBoxImage.Hand);
      }
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
      if (string.IsNullOrEmpty(this.currentFilePath))
      {
        // The Save As handler records the chosen path, so later saves go straight to that file.
        this.SaveAsButton_Click(sender, e);
      }
      else
      {
        try
        {
          File.WriteAllText(this.currentFilePath, this.editor.Text);
          this.SetStatus("Gespeichert: " + this.currentFilePath);
        }
        catch (Exception ex)
        {
          MessageBox.Show("Speichern fehlgeschlagen: " + ex.Message, "MelraTix", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
      }
    }

    private void SaveAsButton_Click(object sender, RoutedEventArgs e)
    {
      SaveFileDialog dialog = new SaveFileDialog();
      dialog.Filter = "Alle Dateien|*.*|Textdateien|*.txt|C#|*.cs|C/C++|*.h;*.c;*.cpp;*.hpp|HTML|*.html|JavaScript|*.js;*.ts;*.jsx;*.tsx|JSON|*.json|XML|*.xml|Markdown|*.md|CSS|*.css";
      if (!dialog.ShowDialog().GetValueOrDefault())
        return;
      try
      {
        // The write happens before the path is assigned, so a failed write leaves currentFilePath
        // pointing at the old file.
        File.WriteAllText(dialog.FileName, this.editor.Text);
        this.currentFilePath = dialog.FileName;
        // Saving under a new extension also switches highlighting: saving as notes.json selects
        // the JSON entry.
        this.SelectLanguageForExtension(Path.GetExtension(dialog.FileName));
        this.SetStatus("Gespeichert: " + this.currentFilePath);
      }
      catch (Exception ex)
      {
        MessageBox.Show("Speichern fehlgeschlagen: " + ex.Message, "MelraTix", MessageBoxButton.OK, MessageBoxImage.Hand);
      }
    }

    /// <summary>Dropdown anhand einer Dateiendung umschalten (Dateibaum/Doppelklick).</summary>
    private void SelectLanguageForExtension(string extension)
    {
      // The leading dot is dropped and the case is folded, so ".CS" becomes "cs". A file without
      // an extension gives an empty string, which matches nothing.
      string normalizedExtension = extension.TrimStart('.').ToLowerInvariant();
      for (int index = 0; index < this.languageSelector.Items.Count; ++index)
      {
        // Scans the dropdown for the item whose definition corresponds to the extension. Items
        // with a null definition are skipped, so Plain Text is never chosen here. If nothing
        // matches, the current selection stays.
        if (this.languageSelector.Items[index] is HighlightItem item && item.Definition != null && (normalizedExtension == "cs" && item.Definition == "C#" || (normalizedExtension == "h" || normalizedExtension == "c" || normalizedExtension == "cpp") && item.Definition == "C/C++ Header" || normalizedExtension == "hpp" && item.Definition == "C/C++ Header" || (normalizedExtension == "html" || normalizedExtension == StringTable.Get(1530708773)) && item.Definition == "HTML" || normalizedExtension == "css" && item.Definition == "CSS" || (normalizedExtension == "js" || normalizedExtension == "ts" || normalizedExtension == "jsx" || normalizedExtension == "tsx") && item.Definition == "JavaScript" || normalizedExtension == "json" && item.Definition == "JSON" || normalizedExtension == "xml" && item.Definition == "XML" || (normalizedExtension == "md" || normalizedExtension == StringTable.Get(1530709208)) && item.Definition == "Markdown"))
        {
          // Changing SelectedIndex raises SelectionChanged, which applies the highlighting.
          // Setting the index that is already selected raises nothing.
          this.languageSelector.SelectedIndex = index;
          break;
        }
      }
    }

    /// <summary>
    /// Every message gets the same fixed suffix, so callers pass only the message itself.
    /// </summary>
    private void SetStatus(string text) => this.statusText.Text = text + "  ·  © Max Mustermann 8. März 2026";

    /// <summary>Den Dateibaum anzeigen.</summary>
    private void BrowseFolderButton_Click(object sender, RoutedEventArgs e)
    {
      // The Windows Forms dialog is disposable, and the using block releases it on every path,
      // including cancel.
      using (System.Windows.Forms.FolderBrowserDialog browserDialog = new System.Windows.Forms.FolderBrowserDialog()
      {
        Description = "Ordner zum Öffnen auswählen",
        UseDescriptionForTitle = true
      })
      {
        if (browserDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
          return;
        this.currentFolderPath = browserDialog.SelectedPath;
        this.BuildFolderTree(this.currentFolderPath);
        this.SetStatus("Ordner geöffnet: " + this.currentFolderPath);
      }
    }

    /// <summary>Den Dateibaum aus einem Wurzelordner aufbauen.</summary>
    private void BuildFolderTree(string rootPath)
    {
      this.folderTree.Items.Clear();
      TreeViewItem root = new TreeViewItem();
      // Header is for display only, while Tag holds the full path that the tree handlers read.
      root.Header = Path.GetFileName(rootPath) ?? rootPath;
      root.Tag = rootPath;
      root.IsExpanded = true;
      try
      {
        // Subfolders are listed before files. Names starting with a dot are skipped for folders
        // but not for files.
        foreach (string directory in Directory.GetDirectories(rootPath))
        {
          string fileName = Path.GetFileName(directory);
          if (fileName != null && !fileName.StartsWith('.'))
          {
            TreeViewItem item = new TreeViewItem()
            {
              Header = "📁 " + fileName,
              Tag = directory
            };
            // The whole subtree is scanned eagerly here, so a deep folder is read completely
            // before the tree appears.
            this.AddSubfolders(item, directory);
            root.Items.Add(item);
          }
        }
        foreach (string file in Directory.GetFiles(rootPath))
        {
          string fileName = Path.GetFileName(file);
          if (fileName != null)
            root.Items.Add(new TreeViewItem()
            {
              Header = "📄 " + fileName,
              Tag = file
            });
        }
      }
      catch (Exception ex)
      {
        // After an error, the root is still added below, with whatever children were collected
        // before the failure.
        MessageBox.Show("Ordner konnte nicht gelesen werden: " + ex.Message, "MelraTix", MessageBoxButton.OK, MessageBoxImage.Exclamation);
      }
      this.folderTree.Items.Add(root);
    }

    /// <summary>Unterordner rekursiv einhängen.</summary>
    private void AddSubfolders(TreeViewItem parent, string path)
    {
      // Follows the same pattern as BuildFolderTree one level down. Any error, such as a denied
      // folder, is swallowed, which leaves this node with the children added so far while the rest
      // of the tree is still built.
      try
      {
        foreach (string directory in Directory.GetDirectories(path))
        {
          string fileName = Path.GetFileName(directory);
          if (fileName != null && !fileName.StartsWith('.'))
          {
            TreeViewItem item = new TreeViewItem()
            {
              Header = "📁 " + fileName,
              Tag = directory
            };
            this.AddSubfolders(item, directory);
            parent.Items.Add(item);
          }
        }
        foreach (string file in Directory.GetFiles(path))
        {
          string fileName = Path.GetFileName(file);
          if (fileName != null)
            parent.Items.Add(new TreeViewItem()
            {
              Header = "📄 " + fileName,
              Tag = file
            });
        }
      }
      catch
      {
      }
    }

    /// <summary>Einfacher Klick = Dateipfad in der Statuszeile anzeigen.</summary>
    private void FolderTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      // Folder nodes carry a directory path in Tag, and File.Exists is false for those, so only
      // file nodes update the status.
      if (!(this.folderTree.SelectedItem is TreeViewItem selectedItem) || !(selectedItem.Tag is string path) || !File.Exists(path))
        return;
      this.SetStatus(path);
    }

    /// <summary>Doppelklick = Datei im rechten Editor öffnen und bearbeiten.</summary>
    private void FolderTree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // Uses the same filter as a single click, so double-clicking a folder node does nothing.
      if (!(this.folderTree.SelectedItem is TreeViewItem selectedItem) || !(selectedItem.Tag is string path) || !File.Exists(path))
        return;
      try
      {
        this.editor.Text = File.ReadAllText(path);
        this.currentFilePath = path;
        this.SelectLanguageForExtension(Path.GetExtension(path));
        this.SetStatus("Geöffnet: " + path);
      }
      catch (Exception ex)
      {
        MessageBox.Show("Öffnen fehlgeschlagen: " + ex.Message, "MelraTix", MessageBoxButton.OK, MessageBoxImage.Hand);
      }
    }

    /// <summary>Logo aus dem Web laden; bei einem Fehler wird das Bild ausgeblendet.</summary>
    private async void LoadLogo()
    {
      // The closure object carries the window and the downloaded bytes to ShowLogo, which runs on
      // the dispatcher.
      LogoLoadClosure closure = new LogoLoadClosure();
      closure.owner = this;
      try
      {
        // ConfigureAwait(true) resumes on the UI thread, so the catch block below can touch
        // logoImage directly.
        closure.contents = await httpClient.GetByteArrayAsync(StringTable.Get(1530708422)).ConfigureAwait(true);
        // Awaiting the dispatcher call means an exception thrown inside ShowLogo reaches the same
        // catch.
        await this.Dispatcher.InvokeAsync(closure.ShowLogo);
      }
      catch
      {
        // Any failure, whether from the download or from showing the image, hides the image
        // element instead of leaving an empty slot.
        this.logoImage.Visibility = Visibility.Collapsed;
      }
    }

    /// <summary>Über-Dialog öffnen.</summary>
    private void AboutButton_Click(object sender, RoutedEventArgs e)
    {
      // The dialog gets the same logo address and downloads it again with its own client. Setting
      // Owner lets its CenterOwner startup location work, and ShowDialog blocks until the dialog
      // closes.
      new AboutWindow(StringTable.Get(1530708422))
      {
        Owner = this
      }.ShowDialog();
    }

    /// <summary>Hilfe-Link über die Shell öffnen.</summary>
    private void HelpLinkButton_Click(object sender, RoutedEventArgs e)
    {
      // UseShellExecute = true lets the shell choose the handler for the address. Without it, .NET
      // would try to start the address as an executable.
      Process.Start(new ProcessStartInfo()
      {
        FileName = StringTable.Get(1530709026),
        UseShellExecute = true
      });
    }

    /// <summary>
    /// ComboBox shows an item's ToString when no template is set, so ToString returns Name for
    /// display. Definition is the name used for the highlighting lookup.
    /// </summary>
    private sealed record HighlightItem(string Name, string? Definition)
    {
      public override string ToString() => this.Name;
    }

    /// <summary>Makes a bitmap from downloaded bytes, read at once so the stream can close.</summary>
    internal static BitmapImage CreateLogo(byte[] contents)
    {
      BitmapImage bitmap = new BitmapImage();
      using (MemoryStream stream = new MemoryStream(contents))
      {
        bitmap.BeginInit();
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.StreamSource = stream;
        bitmap.EndInit();
      }
      return bitmap;
    }

    private sealed class LogoLoadClosure
    {
      public MainWindow? owner;
      public byte[]? contents;

      /// <summary>Shows the downloaded bytes in the header; LoadLogo catches what it throws.</summary>
      public void ShowLogo() => this.owner!.logoImage.Source = MainWindow.CreateLogo(this.contents!);
    }
  }

  public sealed partial class AboutWindow : Window
  {
    /// <summary>
    /// This client is separate from MainWindow's and is shared by every about dialog.
    /// </summary>
    private static readonly HttpClient httpClient = new HttpClient();

    public AboutWindow(string logoUrl)
    {
      this.InitializeComponent();
      // The constructor does not wait for the download, so the dialog opens at once and the logo
      // appears later or stays hidden.
      this.LoadLogo(logoUrl);
    }

    /// <summary>Logo laden; bei einem Fehler wird das Bild ausgeblendet.</summary>
    private async void LoadLogo(string logoUrl)
    {
      AboutLoadClosure closure = new AboutLoadClosure();
      closure.window = this;
      try
      {
        // The call resumes on the UI thread, so the catch below can collapse logoImage safely.
        closure.contents = await httpClient.GetByteArrayAsync(logoUrl).ConfigureAwait(true);
        await this.Dispatcher.InvokeAsync(closure.ShowLogo);
      }
      catch
      {
        this.logoImage.Visibility = Visibility.Collapsed;
      }
    }

    /// <summary>Schließt diesen Dialog.</summary>
    private void CloseButton_Click(object sender, RoutedEventArgs e) => this.Close();

    private sealed class AboutLoadClosure
    {
      public AboutWindow? window;
      public byte[]? contents;

      public void ShowLogo() => this.window!.logoImage.Source = MainWindow.CreateLogo(this.contents!);
    }
  }
}
