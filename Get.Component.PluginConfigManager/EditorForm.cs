/*
 * Builds a two-column grid with a label and an editor for each parameter, followed by a Save and a
 * Cancel button. Save closes the dialog with OK. Each editor's Name is its parameter's name and
 * its Tag holds the current value text, which is put into the editor when the form loads. Values
 * reads the texts back keyed by name, as ConfigManager.Save expects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Get.Component.PluginConfigManager
{
    /// <summary>
    /// The editor window: a drop-down of the options where a parameter has them, a text box
    /// otherwise; each control is named after its parameter.
    /// </summary>
    internal class EditorForm : Form
    {
        private readonly List<Control> _editors = new List<Control>();

        public EditorForm(string name, List<IBaseParameter> parameters)
        {
            Text = name;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            StartPosition = FormStartPosition.CenterScreen;

            var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(10) };
            foreach (var parameter in parameters)
            {
                // A drop-down is used only when options exist. DropDownList lets the user pick an
                // option name but not type free text.
                Control editor = parameter.SelectionOptions is { Count: > 0 } options
                    ? new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DataSource = options.Select(x => x.Name).ToList() }
                    : new TextBox();
                editor.Name = parameter.Name;
                editor.Width = 200;
                editor.Tag = parameter.ToString();
                // Parameter names must be unique, because Values builds a dictionary keyed by them
                // and throws on a repeat.
                _editors.Add(editor);
                table.Controls.Add(new Label { Text = parameter.Name, AutoSize = true, Anchor = AnchorStyles.Left });
                table.Controls.Add(editor);
            }

            // Its OK result is what makes OpenEditorView save. AcceptButton and CancelButton below
            // tie Enter and Escape to these two buttons.
            var save = new Button { Name = "Save", Text = "Сохранить", DialogResult = DialogResult.OK };
            var cancel = new Button { Name = "Cancel", Text = "Отмена", DialogResult = DialogResult.Cancel };
            table.Controls.Add(save);
            table.Controls.Add(cancel);
            Controls.Add(table);
            AcceptButton = save;
            CancelButton = cancel;
            // The texts are put into the editors at Load, once the controls and their bound lists
            // exist.
            Load += (sender, e) => _editors.ForEach(x => x.Text = (string)x.Tag);
        }

        /// <summary>
        /// The text of each parameter's control, by parameter name.
        /// </summary>
        public Dictionary<string, string> Values => _editors.ToDictionary(x => x.Name, x => x.Text);
    }
}
