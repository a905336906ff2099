using System;
using System.Windows.Forms;

namespace com.Jallalia.MediaBridge
{
	/// <summary>
	/// Edits the player, port, address and hide-player settings.
	/// </summary>
	public class SettingsForm : Form
	{
		internal ComboBox plugin = new ComboBox();
		internal TextBox port = new TextBox();
		internal TextBox address = new TextBox();
		internal CheckBox hidePlayer = new CheckBox();
		internal Button ok = new Button();

		public SettingsForm(Settings settings, string[] pluginNames)
		{
			Text = "Settings";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ClientSize = new System.Drawing.Size(260, 150);
			// DropDownList lets the user pick only one of the listed plugin names.
			plugin.DropDownStyle = ComboBoxStyle.DropDownList;
			plugin.Items.AddRange(pluginNames);
			// A saved plugin that is not in the list leaves nothing selected, and Apply then keeps
			// the saved one.
			plugin.SelectedItem = settings.Plugin;
			port.Text = Convert.ToString(settings.Port);
			address.Text = settings.Address;
			hidePlayer.Text = "Hide the player";
			hidePlayer.Checked = settings.HidePlayer;
			AddRow("Player", plugin, 10);
			AddRow("Port", port, 40);
			AddRow("Address", address, 70);
			hidePlayer.SetBounds(80, 98, 170, 20);
			ok.Text = "OK";
			// Pressing OK closes the dialog with the OK result; Enter does the same through
			// AcceptButton.
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(170, 122, 80, 24);
			Controls.AddRange(new Control[] { hidePlayer, ok });
			AcceptButton = ok;
		}

		void AddRow(string label, Control control, int top)
		{
			Label text = new Label();
			text.Text = label;
			// The label sits 3 pixels lower than its control so that the two texts line up.
			text.SetBounds(10, top + 3, 70, 20);
			control.SetBounds(80, top, 170, 20);
			Controls.Add(text);
			Controls.Add(control);
		}

		/// <summary>
		/// Copies what the dialog holds into settings; a port that is not a number is left as it
		/// was.
		/// </summary>
		public void Apply(Settings settings)
		{
			// Nothing selected means the plugin setting stays as it was.
			if (plugin.SelectedItem != null)
				settings.Plugin = (string)plugin.SelectedItem;
			int newPort;
			if (int.TryParse(port.Text, out newPort))
				settings.Port = newPort;
			settings.Address = address.Text;
			settings.HidePlayer = hidePlayer.Checked;
		}
	}
}
