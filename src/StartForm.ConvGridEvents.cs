/*
 * Drives the grid of conventional sounder sounds, where each row up to ConvConfig.Files.Length
 * mirrors one entry of that array and the row after it is the new-row slot. Grid and menu events
 * are routed by column index to handlers that change the entry, and most handlers end by calling
 * FillConvDataGridRow to redraw the row from it. Row 0 is a tone row whose play-tone, repeat and
 * encoded cells are locked, and rows 1 and 2 carry alarm and pre-alarm labels. Conv.AllowUpdates
 * is a shared gate: handlers do nothing while it is false, and code clears it around its own grid
 * edits so those edits are not handled again. Playback goes through MainPlayer in loops that pump
 * messages with Application.DoEvents until the player stops or a stop-all is raised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;
using System.Resources;

namespace CalneTia {
	public partial class StartForm : System.Windows.Forms.Form {

		/// <summary>
		/// Writes one entry into grid row Index, using columns 0 type, 1 path, 4 length, 5 play
		/// tone, 6 repeat, 7 encoded and 8 size. Repeat is used directly as an index into the
		/// combo's items, so it must be below the item count. The method also changes the entry:
		/// Encoded is cleared when the size column cannot show an encoded size. Row 0 is either
		/// marked as a tone message or reset to "DEFAULT".
		/// </summary>
		private void FillConvDataGridRow(DB.SounderConfig.SoundItem AudioFile, int Index)
		{
			// An empty grid has no cells to write, so indexing it would throw.
			if (dataGridViewConv.RowCount == 0)
			{
				return;
			}
			dataGridViewConv[0, Index].Value = AudioFile.FileType;
			// The "DEFAULT" marker is not copied into the path cell. Row 0 gets a localized label
			// for it further down.
			if (!AudioFile.inputFilePath.Equals("DEFAULT")) {
				dataGridViewConv[1, Index].Value = AudioFile.inputFilePath;
			}

			dataGridViewConv[4, Index].Value = GetLengthString(AudioFile.inputFileSize);
			if (!(AudioFile.inputFilePath.Equals(""))) {
				dataGridViewConv[5, Index].Value = AudioFile.PlayTone;
				DataGridViewComboBoxCell repeatCell = (DataGridViewComboBoxCell)dataGridViewConv.Rows[Index].Cells[6];
				repeatCell.Value = repeatCell.Items[AudioFile.Repeat];
				dataGridViewConv[7, Index].Value = AudioFile.Encoded;
				// The encoded size is shown only for an encoded entry outside row 0. In every
				// other case the entry is set to not encoded and the input size is shown instead.
				// For example, an entry at row 0 with Encoded true comes out with Encoded false
				// and the input size in column 8.
				if ((AudioFile.Encoded) && (Index != 0)) {
					dataGridViewConv[8, Index].Value = GetSizeString(AudioFile.encodedFileSize);
				}
				else {
					AudioFile.Encoded = false;
					dataGridViewConv[8, Index].Value = GetSizeString(AudioFile.inputFileSize);
				}
			}
			else {
				// A row without a file gets cleared checkboxes. If writing these cells throws, the
				// form is closed.
				try {
					dataGridViewConv[5, Index].Value = false;
					dataGridViewConv[7, Index].Value = false;
					dataGridViewConv[8, Index].Value = GetSizeString(AudioFile.inputFileSize);
				}
				catch { this.Close(); }
			}

			if (Index == 0) {
				// A real file in row 0 marks the entry as a tone message. An empty path is turned
				// into "DEFAULT", and the entry is set to not a tone message and not encoded.
				if ((!(AudioFile.inputFilePath.Equals("DEFAULT"))) && (!(AudioFile.inputFilePath.Equals("")))) {
					AudioFile.isToneMessage = true;
				}
				else {
					AudioFile.inputFilePath = "DEFAULT";
					dataGridViewConv[1, 0].Value = m_ResourceManager.GetString("DEFAULT");
					AudioFile.isToneMessage = false;
					AudioFile.Encoded = false;
				}

				// Columns 5 to 7 of the tone row are painted brown, then forced to fixed values
				// and made read-only below. The tone row never plays a tone prefix, always uses
				// the first repeat item and is never encoded.
				for (int i = 5; i < 8; i++)
				{
					dataGridViewConv[i, 0].Style.BackColor = Color.Brown;
				}

				// Filling row 0 replaces the grid-wide alternating row style and gives row 0 its
				// own brown text style.
				DataGridViewCellStyle rowAlternateStyle = new DataGridViewCellStyle();
				rowAlternateStyle.BackColor = Color.FromArgb(237, 243, 254);
				DataGridViewCellStyle rowStyle = new DataGridViewCellStyle();
				rowStyle.ForeColor = Color.Brown;
				dataGridViewConv.AlternatingRowsDefaultCellStyle = rowAlternateStyle;
				dataGridViewConv.Rows[0].DefaultCellStyle = rowStyle;

				dataGridViewConv[0, 0].Value = m_ResourceManager.GetString("Tone");
				dataGridViewConv[0, 0].ReadOnly = true;
				dataGridViewConv[5, 0].Value = false;
				dataGridViewConv[5, 0].ReadOnly = true;
				dataGridViewConv[6, 0].Value = ((DataGridViewComboBoxCell)dataGridViewConv[6, 0]).Items[0];
				dataGridViewConv[6, 0].ReadOnly = true;
				dataGridViewConv[7, 0].Value = false;
				dataGridViewConv[7, 0].ReadOnly = true;
				dataGridViewConv[8, Index].Value = GetSizeString(AudioFile.inputFileSize);
				
			}
			// Filling either row 1 or row 2 relabels the type cells of both rows. For example,
			// Index 1 also writes row 2, so the grid needs at least three rows at that point.
			if ((Index == 1) || (Index == 2)) {
				dataGridViewConv[0, 1].Value = m_ResourceManager.GetString("ConvAlarm");
				dataGridViewConv[0, 2].Value = m_ResourceManager.GetString("ConvPreAlarm");
			}
		}

		/// <summary>
		/// Stop callback registered with MainPlayer under a key such as "SINGLEBUTTON4". It removes
		/// the first "SINGLEBUTTON".Length characters, parses the rest as a row index (4 here) and
		/// puts the play icon back in column 9 of that row. Keys without that text are ignored.
		/// </summary>
		private void ReplaceConvStringPlay(string keycode)
		{
			if (keycode.Contains("SINGLEBUTTON"))
			{
				keycode = keycode.Remove(0, "SINGLEBUTTON".Length);
				int index = Convert.ToInt32(keycode);
				Image img = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("CalneTia.Resources.playDataGrid.png"));
				((DataGridViewImageCell)dataGridViewConv.Rows[index].Cells[9]).Value = img;

			}
		}

		/// <summary>
		/// Plays entry i Repeat + 1 times after registering funcStop under KEYCODE. For example,
		/// Repeat 2 gives three passes. In each pass, when PlayTone is set, row 0's file is played
		/// first. Then the entry's decoded file is played if it is encoded, and its input file if
		/// not. Each wait spins on DoEvents until the status is no longer "playing" or isStopAll is
		/// set. A stop-all returns at once and skips the remaining passes.
		/// </summary>
		private void AuxiliaryConvPlay(DB.SounderConfig.SoundItem[] files, int i, string KEYCODE, Player.StoppedFile funcStop)
		{

			MainPlayer.AddStopFunc(funcStop, KEYCODE);
			for (int pass = 0; pass < files[i].Repeat + 1; pass++) {
				// Any open playback is closed before the next file is started.
				MainPlayer.closePlay();
				if (files[i].PlayTone) {
					MainPlayer.play(Conv.ConvWorkplacePath + files[0].inputFilePath);
					while (MainPlayer.getStatus().Equals("playing") && (!MainPlayer.isStopAll)) {
						Application.DoEvents();
					}
					if (MainPlayer.isStopAll) {
						return;
					}
				}
				MainPlayer.closePlay();
				if (files[i].Encoded) {
					MainPlayer.play(Conv.ConvWorkplacePath + files[i].decodedFilePath);
				}
				else {
					MainPlayer.play(Conv.ConvWorkplacePath + files[i].inputFilePath);
				}
				while (MainPlayer.getStatus().Equals("playing") && (!MainPlayer.isStopAll)) {
					Application.DoEvents();
				}
				if (MainPlayer.isStopAll) {
					return;
				}
			}
		}

		/// <summary>
		/// Commits the play-tone checkbox of the current row into its entry. It returns false only
		/// when there is no current row. Exceptions, such as from the cast to bool, are swallowed
		/// and still give true.
		/// </summary>
		private bool PlayToneConvColumnSelected()
		{
			if (dataGridViewConv.CurrentCell.RowIndex == -1) {
				return false;
			}
			// EndEdit commits the checkbox state so the cell value read below is the new one.
			dataGridViewConv.EndEdit();
			try {
				// The tone row cannot prefix itself, so its checkbox is forced back to false.
				if (dataGridViewConv.CurrentCell.RowIndex == 0) {
					dataGridViewConv[5, 0].Value = false;
					dataGridViewConv.InvalidateCell(5, 0);
					ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].PlayTone = false;
				}
				else {
					ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].PlayTone = (bool)(dataGridViewConv[5, dataGridViewConv.CurrentCell.RowIndex].Value);
					FillConvDataGridRow(ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex], dataGridViewConv.CurrentCell.RowIndex);
				}
			}
			catch {
			}
			return true;
		}

		/// <summary>
		/// Maps the repeat combo's pending edited text to its item position and stores that
		/// position as Repeat. This reads EditedFormattedValue without ending the edit. If no item
		/// matches, Repeat keeps its old value, and the refill then shows that old value.
		/// </summary>
		private bool RepeatConvColumnSelected()
		{
			if (dataGridViewConv.CurrentCell.RowIndex == -1) {
				return false;
			}
			DataGridViewComboBoxCell repeatCell = (DataGridViewComboBoxCell)dataGridViewConv.Rows[dataGridViewConv.CurrentCell.RowIndex].Cells[6];
			for (short i = 0; i < repeatCell.Items.Count; i++) {
				if (repeatCell.EditedFormattedValue.Equals(repeatCell.Items[i])) {
					ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].Repeat = i;
					repeatCell.Value = repeatCell.Items[i];
				}
			}
			FillConvDataGridRow(ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex], dataGridViewConv.CurrentCell.RowIndex);
			return true;
		}

		/// <summary>
		/// Commits the encoded checkbox of the current row. Row 0 is always forced to false. For
		/// other rows, the value is copied to the entry and written back. UpdateConvFile runs only
		/// when encoding is turned on, before the row is refilled. Exceptions are swallowed, and
		/// the result is true whenever a current row exists.
		/// </summary>
		private bool EncodedConvColumnSelected()
		{
			if (dataGridViewConv.CurrentCell.RowIndex == -1) {
				return false;
			}
			dataGridViewConv.EndEdit();
			try {
				if (dataGridViewConv.CurrentCell.RowIndex == 0) {
					dataGridViewConv[7, 0].Value = false;
					dataGridViewConv.InvalidateCell(7, 0);
					ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].Encoded = false;
				}
				else {
					ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].Encoded = (bool)(dataGridViewConv[7, dataGridViewConv.CurrentCell.RowIndex].Value);
					dataGridViewConv[7, dataGridViewConv.CurrentCell.RowIndex].Value = ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].Encoded;
					dataGridViewConv.InvalidateCell(7, dataGridViewConv.CurrentCell.RowIndex);
					if (ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].Encoded) {
						UpdateConvFile(ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex], -1);
					}
					FillConvDataGridRow(ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex], dataGridViewConv.CurrentCell.RowIndex);
				}
			}
			catch {
			}
			return true;
		}

		/// <summary>
		/// Imports a WAV file chosen by the user into the current row. It returns true only when an
		/// entry was updated. The file is first brought into the folder above the workplace,
		/// obtained by cutting a trailing "System\" from ConvWorkplacePath (for example,
		/// "C:\X\System\" gives "C:\X\"). It is then copied into the workplace itself, and its
		/// relative path is stored. Row 0 always ends up as an amplified copy named USER_TONE.WAV.
		/// </summary>
		private bool SearchConvClicked()
		{
			if (dataGridViewConv.CurrentCell.RowIndex == -1) {
				return false;
			}
			OpenFileDialog openFileDialog1 = new OpenFileDialog();
			openFileDialog1.InitialDirectory = Conv.ConvWorkplacePath.Remove((Conv.ConvWorkplacePath.Length - "System\\".Length));
			openFileDialog1.Filter = "Wav files (*.wav)|*.wav";
			openFileDialog1.Title = m_ResourceManager.GetString("Import");
			if (openFileDialog1.ShowDialog() == DialogResult.OK) {
				System.IO.FileInfo myFile = new System.IO.FileInfo(openFileDialog1.FileName);
				if (myFile.Exists) {
					// ValidWavFile rejects unusable files before anything is copied.
					if (!ValidWavFile(myFile.FullName, true)) {
						return false;
					}
					string destPath = Conv.ConvWorkplacePath.Remove((Conv.ConvWorkplacePath.Length - "System\\".Length)) + myFile.Name;
					// The copy-and-process branch runs only when the file is in neither the parent
					// folder nor the workplace.
					if ((!myFile.FullName.Equals(destPath)) && (!myFile.FullName.Equals(Conv.ConvWorkplacePath + myFile.Name))) {
						bool overWriting = false;
						// An existing file of the same name in the parent folder is overwritten
						// only after the user confirms.
						if (FileExists(destPath)) {
							DialogResult result = MessageBox.Show(m_ResourceManager.GetString("FileExists"), m_ResourceManager.GetString("Attention"), MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
							if (!result.Equals(DialogResult.OK)) {
								return false;
							}
							overWriting = true;
						}
						myFile.CopyTo(destPath, true);

						short tmpNormalization = AudioDecoder.GetNormalization(destPath);
						// For the tone row, the copy is normalized when GetNormalization returns
						// nonzero and then amplified into USER_TONE.WAV. The plain copy is deleted
						// unless it replaced a file that was already there.
						if (dataGridViewConv.CurrentCell.RowIndex == 0) {
							if (tmpNormalization != 0) {
								AudioDecoder.NormalizeFile(destPath, tmpNormalization);
							}
							AudioDecoder.FileAmplification(destPath, destPath.Remove(destPath.Length - myFile.Name.Length) + "USER_TONE.WAV", 300);
							if(!overWriting)
							{
								System.IO.FileInfo copiedFile = new System.IO.FileInfo(destPath);
								copiedFile.Delete();
							}
							destPath = destPath.Remove(destPath.Length - myFile.Name.Length) + "USER_TONE.WAV";
						}
						else {
							// Other rows are normalized at this stage only when the value exceeds
							// 90.
							if (tmpNormalization > 90) {
								AudioDecoder.NormalizeFile(destPath, tmpNormalization); 
							}
						}
					}
					else {
						// A file already in the parent folder or the workplace is itself the source.
						destPath = myFile.FullName;
						// For the tone row, a file already in place is normalized when the value
						// differs from 99 and then amplified into USER_TONE.WAV, unless it is
						// USER_TONE.WAV itself.
						if ((dataGridViewConv.CurrentCell.RowIndex == 0) && (!myFile.FullName.Equals(destPath.Remove(destPath.Length - myFile.Name.Length) + "USER_TONE.WAV"))) {
							short tmpNormalization = AudioDecoder.GetNormalization(destPath);
							if (tmpNormalization != 99) {
								AudioDecoder.NormalizeFile(destPath, tmpNormalization);
							}

							AudioDecoder.FileAmplification(myFile.FullName, destPath.Remove(destPath.Length - myFile.Name.Length) + "USER_TONE.WAV", 300);
							destPath = destPath.Remove(destPath.Length - myFile.Name.Length) + "USER_TONE.WAV";
						}
					}
					System.IO.FileInfo destFile = new System.IO.FileInfo(destPath);
					// Whatever destPath now names is copied into the workplace unless it is
					// already there. From this point destPath refers to the workplace copy.
					if (!destPath.Equals(Conv.ConvWorkplacePath + destFile.Name))
						destFile.CopyTo(Conv.ConvWorkplacePath + destFile.Name, true);
					destPath = Conv.ConvWorkplacePath + destFile.Name;
					// Non-tone files get one more normalization in the workplace when the value
					// differs from 99.
					if (dataGridViewConv.CurrentCell.RowIndex != 0 && !destPath.Contains("USER_TONE.WAV")) {
						short tmpNormalization = AudioDecoder.GetNormalization(destPath);
						if (tmpNormalization != 99) {
							AudioDecoder.NormalizeFile(destPath, tmpNormalization);
						}
					}

					string PathFinal = getRelativePath(Conv.ConvWorkplacePath, destPath);
					// An empty relative path falls back to the chosen file's full path.
					if (PathFinal.Equals("")) {
						PathFinal = myFile.FullName;
					}

					// The row is cleared before the new path is stored, so no state from the
					// previous file remains.
					CleanConvRow(dataGridViewConv.CurrentCell.RowIndex);
					ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].inputFilePath = PathFinal;
					// Default repeat positions are set per row: row 1 gets 3, row 2 gets 1, and
					// all other rows get 0.
					switch (dataGridViewConv.CurrentCell.RowIndex) {
						case 0:
							ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].Repeat = 0;
							break;
						case 1:
							ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].Repeat = 3; 
							break;
						case 2:
							ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].Repeat = 1;
							break;

						default:
							ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].Repeat = 0; 
							break;

					}
					UpdateConvFile(ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex], -1);
					// Encoded is cleared again for the tone row after UpdateConvFile.
					if (dataGridViewConv.CurrentCell.RowIndex == 0) {
						ConvConfig.Files[0].Encoded = false;
					}
					FillConvDataGridRow(ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex], dataGridViewConv.CurrentCell.RowIndex);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Callback given to the Edit dialog, which is called with the saved file's path. It stores
		/// the relative path and encoded flag in the current row's entry, and row 0 is never
		/// encoded. A new recording gets the same default repeats as an import. If TotalConvCount
		/// then reports false, the size message is shown, the row is cleared and the total is
		/// recounted.
		/// </summary>
		private void recordedConvFileLocation(string path, bool encoded, bool recorded)
		{
			ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].inputFilePath = getRelativePath(Conv.ConvWorkplacePath, path);
			ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].Encoded = encoded;
			if (dataGridViewConv.CurrentCell.RowIndex == 0) {
				ConvConfig.Files[0].Encoded = false;
			}
			if (recorded) {
				switch (dataGridViewConv.CurrentCell.RowIndex) {
					case 0:
						ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].Repeat = 0;
						break;
					case 1:
						ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].Repeat = 3;
						break;
					case 2:
						ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].Repeat = 1;
						break;
					default:
						ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].Repeat = 0;
						break;
				}
			}

			UpdateConvFile(ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex], -1);
			FillConvDataGridRow(ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex], dataGridViewConv.CurrentCell.RowIndex);
			if (!TotalConvCount()) {
				MessageBox.Show(m_ResourceManager.GetString("totalsizemessage"));
				CleanConvRow(dataGridViewConv.CurrentCell.RowIndex);
				TotalConvCount();
			}
		}

		/// <summary>
		/// Opens the modal Edit dialog on the current row's file. Playback is stopped first. If no
		/// plugged device has the class "Conventional", the memory limit passed to the dialog is
		/// reset to MaximumMemorySizeValue. The dialog shares the player and the Block and UnBlock
		/// delegates of editForm, and it reports back through recordedConvFileLocation.
		/// </summary>
		private bool EditConvClicked()
		{
			int conventionalCount = 0;
			if (dataGridViewConv.CurrentCell.RowIndex == -1) {
				return false;
			}
			if (!MainPlayer.isStopAll)
			{
				MainPlayer.stopAll();
			}

			foreach (DB.USBDevice device in MainDB.PluggedSounders) {
				if (device.DeviceClass == "Conventional") {
					conventionalCount++;
				}
			}
			if (conventionalCount == 0) {
				ConvConfig.MinMemSize = MaximumMemorySizeValue;
			}
			
			Edit form = new Edit(ConvConfig.MinMemSize, ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].Encoded);
			form.LoadNewData(Conv.ConvWorkplacePath + ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].inputFilePath, Conv.ConvWorkplacePath);

			form.RecordedFileLocation = recordedConvFileLocation;
			form.player = editForm.player;
			form.Block = editForm.Block;
			form.UnBlock = editForm.UnBlock;
			// The dialog is placed one third of the form's width to the right of the form's left
			// edge, at the same top.
			form.SetDesktopLocation(this.Location.X + this.Size.Width / 3, this.Location.Y);
			form.ShowDialog();
			return true;
		}

		/// <summary>
		/// Toggles playback of the current row: a click during playback stops everything. Otherwise
		/// the play icon in column 9 becomes a stop icon, and ReplaceConvStringPlay is registered
		/// to restore it. Repeat position 3 keeps restarting the sequence for as long as
		/// MainPlayer.IsPlaying() reports true after a run.
		/// </summary>
		private bool PlayConvClicked()
		{
			if (dataGridViewConv.CurrentCell.RowIndex == -1) {
				return false;
			}
			//if is playing => stop
			if (MainPlayer.IsPlaying()) {
				MainPlayer.stopAll();
				return true;
			}

			if (!MainPlayer.isStopAll)
			{
				MainPlayer.stopAll();
			}

			// An empty file cell means there is nothing to play.
			if (((DataGridViewTextBoxCell)dataGridViewConv.Rows[dataGridViewConv.CurrentCell.RowIndex].Cells[1]).Value.Equals("")) {
				return true;
			}
			DB.SounderConfig.SoundItem[] files = ConvConfig.Files;

			Image img = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("CalneTia.Resources.stopDataGrid.png"));
			((DataGridViewImageCell)dataGridViewConv.Rows[dataGridViewConv.CurrentCell.RowIndex].Cells[9]).Value = img;
			if (files[dataGridViewConv.CurrentCell.RowIndex].Repeat == 3) {
				AuxiliaryConvPlay(files, dataGridViewConv.CurrentCell.RowIndex, "SINGLEBUTTON" + dataGridViewConv.CurrentCell.RowIndex.ToString(), ReplaceConvStringPlay);
				Application.DoEvents();
				while (MainPlayer.IsPlaying()) {
					AuxiliaryConvPlay(files, dataGridViewConv.CurrentCell.RowIndex, "SINGLEBUTTON" + dataGridViewConv.CurrentCell.RowIndex.ToString(), ReplaceConvStringPlay);
					Application.DoEvents();
				}
			}
			else {
				AuxiliaryConvPlay(files, dataGridViewConv.CurrentCell.RowIndex, "SINGLEBUTTON" + dataGridViewConv.CurrentCell.RowIndex.ToString(), ReplaceConvStringPlay);
			}
			// Playback is stopped at the end unless a stop-all is already set.
			if (!MainPlayer.isStopAll)
			{
				MainPlayer.stopAll();
			}
			return true;
		}

		/// <summary>
		/// Commits the type cell of the current row. A row 0 without a user file is cleared with
		/// AllowUpdates off, so the clearing is not handled again. A valid row with a value gets
		/// its FileType stored and is refilled. Any other case clears the row.
		/// </summary>
		private bool EditTypeConvRow()
		{
			if (dataGridViewConv.CurrentCell.RowIndex == 0) {
				if (ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].inputFilePath.Equals("DEFAULT") || ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].inputFilePath.Equals("")) {
					Conv.AllowUpdates = false;
					CleanConvRow(dataGridViewConv.CurrentCell.RowIndex);
					Conv.AllowUpdates = true;
					return true;
				}
			}

			// The non-short-circuit & evaluates both conditions, so the array length is always
			// read.
			if (((dataGridViewConv[0, dataGridViewConv.CurrentCell.RowIndex].Value != DBNull.Value)) & (ConvConfig.Files.Length - 1 >= dataGridViewConv.CurrentCell.RowIndex)) {
				ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].FileType = (string)(dataGridViewConv[0, dataGridViewConv.CurrentCell.RowIndex].Value);
				FillConvDataGridRow(ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex], dataGridViewConv.CurrentCell.RowIndex);
				return true;
			}
			CleanConvRow(dataGridViewConv.CurrentCell.RowIndex);
			return true;
		}

		/// <summary>
		/// Commits a path typed into column 1, relative to the workplace. The path is accepted only
		/// if the file exists. A missing file or a path that makes FileInfo throw clears the row.
		/// </summary>
		private bool EditFileConvRow()
		{
			if (dataGridViewConv[1, dataGridViewConv.CurrentCell.RowIndex].Value != DBNull.Value) {
				if (dataGridViewConv.CurrentCell.RowIndex == 0) {
					// Row 0 with no user file is put back to "DEFAULT" under a closed gate. This
					// decision depends on the entry's stored path, not on the typed text.
					if (ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].inputFilePath.Equals("DEFAULT") || ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].inputFilePath.Equals("")) {
						Conv.AllowUpdates = false;
						CleanConvRow(dataGridViewConv.CurrentCell.RowIndex);
						ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].inputFilePath = "DEFAULT";
						dataGridViewConv[1, dataGridViewConv.CurrentCell.RowIndex].Value = m_ResourceManager.GetString("DEFAULT");
						Conv.AllowUpdates = true;
						return true;
					}
				}
				if ((ConvConfig.Files.Length > dataGridViewConv.CurrentCell.RowIndex)) {
					// An empty typed path leaves the entry unchanged.
					if (((string)(dataGridViewConv[1, dataGridViewConv.CurrentCell.RowIndex].Value)).Equals("")) {
						return true;
					}
					try {
						System.IO.FileInfo typedFile = new System.IO.FileInfo(Conv.ConvWorkplacePath + ((string)(dataGridViewConv[1, dataGridViewConv.CurrentCell.RowIndex].Value)));
						if (typedFile.Exists) {
							ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].inputFilePath = ((string)(dataGridViewConv[1, dataGridViewConv.CurrentCell.RowIndex].Value));
							UpdateConvFile(ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex], -1);
							if (dataGridViewConv.CurrentCell.RowIndex == 0) {
								ConvConfig.Files[0].Encoded = false;
							}
							FillConvDataGridRow(ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex], dataGridViewConv.CurrentCell.RowIndex);
							return true;
						}
						CleanConvRow(dataGridViewConv.CurrentCell.RowIndex);
					}
					catch {
						CleanConvRow(dataGridViewConv.CurrentCell.RowIndex);
					}
				}
			}
			CleanConvRow(dataGridViewConv.CurrentCell.RowIndex);
			return true;
		}

		/// <summary>
		/// Fires as soon as a cell becomes dirty, before its edit is committed. An edit in the
		/// new-row slot adds a row, or at MAXCONVFILES warns the user and removes the last bound
		/// row with the gate closed. Otherwise the checkbox and combo columns (5, 6, 7) are
		/// dispatched.
		/// </summary>
		private void dataGridViewConv_CurrentCellDirtyStateChanged(object sender, System.EventArgs e) {
			if (Conv.AllowUpdates) {
				Conv.HasBeenClicked = true;
				if (dataGridViewConv.CurrentCell.RowIndex >= ConvConfig.Files.Length)
				{
					if (ConvConfig.Files.Length >= Conv.MAXCONVFILES)
					{
						Conv.AllowUpdates = false;
						MessageBox.Show(String.Format(m_ResourceManager.GetString("MaxFiles"), Conv.MAXCONVFILES.ToString()), m_ResourceManager.GetString("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						dataGridViewConv.EndEdit();
						dataGridViewConv[0, 0].Selected = true;
						// Removing the last bound row discards the row that was just started, and
						// the gate stays closed while the binding source changes.
						convDataGridTableBindingSource.RemoveAt(this.uSBDeviceListDataSet_Conv.ConvDataGridTable.Rows.Count - 1); 
						Conv.AllowUpdates = true;  
						return;
					}
					else
					{
						AddConvRow();
						return;
					}
				}
				switch (dataGridViewConv.CurrentCell.ColumnIndex) {
					case 5:
						PlayToneConvColumnSelected();
						break;
					case 6:
						RepeatConvColumnSelected();
						break;
					case 7:
						EncodedConvColumnSelected();
						// If the new encoded state breaks the total size limit, the row is put
						// back to encoded and refilled, and the total is recounted. In effect,
						// turning encoding off is refused when the unencoded file would not fit.
						if (!TotalConvCount())
						{
							MessageBox.Show(m_ResourceManager.GetString("totalsizemessage"));
							ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].Encoded = true;
							dataGridViewConv.EndEdit();
							dataGridViewConv[7, dataGridViewConv.CurrentCell.RowIndex].Value = true;
							dataGridViewConv.InvalidateCell(7, dataGridViewConv.CurrentCell.RowIndex);
							
							if (ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex].Encoded) {
								UpdateConvFile(ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex], -1);
							}
							FillConvDataGridRow(ConvConfig.Files[dataGridViewConv.CurrentCell.RowIndex], dataGridViewConv.CurrentCell.RowIndex);
							TotalConvCount();
						}
						break;
				}
			}
		}
		/// <summary>
		/// Handles the button columns of an existing row: 2 imports, 3 opens the editor and 9 plays
		/// or stops.
		/// </summary>
		private void dataGridViewConv_CellContentClick(object sender, DataGridViewCellEventArgs e) {
			if (Conv.AllowUpdates) {
				Conv.HasBeenClicked = true;
				if ((dataGridViewConv.CurrentCell.RowIndex >= ConvConfig.Files.Length) || (e.RowIndex == -1))
				{
					return;
				}

				switch (dataGridViewConv.CurrentCell.ColumnIndex) {

					case 2:
						Conv.AllowUpdates = false;
						SearchConvClicked();
						// If an imported file does not fit, encoding is tried next. If even the
						// encoded file does not fit, the row is deleted.
						if (!TotalConvCount())
						{
							dataGridViewConv[7, dataGridViewConv.CurrentCell.RowIndex].Value = true;
							EncodedConvColumnSelected();
							if (!TotalConvCount())
							{
								MessageBox.Show(m_ResourceManager.GetString("totalsizemessage"));
								DeletedConvRow(dataGridViewConv.CurrentCell.RowIndex);
								TotalConvCount();
							}
						}
						// About 600 ms of message pumping runs while the gate is still closed, so
						// grid events processed during the pause are ignored.
						for (int i = 0; i < 6; i++)
						{
							Application.DoEvents();
							Thread.Sleep(100);
						}
						Conv.AllowUpdates = true;
						break;

					case 3:
						EditConvClicked();
						break;
					case 9:
						PlayConvClicked();
						break;
				}
			}
		}

		
		/// <summary>
		/// Delete key: after confirmation, the current row is deleted, the total is recounted and
		/// Conventional_Load runs.
		/// </summary>
		private void dataGridViewConv_KeyDown(object sender, KeyEventArgs e) {
			if (Conv.AllowUpdates) {
				Conv.HasBeenClicked = true;
				if (e.KeyCode.Equals(Keys.Delete)) {
					DialogResult result = MessageBox.Show(m_ResourceManager.GetString("mDelete"), m_ResourceManager.GetString("Attention"), MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
					if (result.Equals(DialogResult.OK)) {
						DeletedConvRow(dataGridViewConv.CurrentCell.RowIndex);
						TotalConvCount();
						Conventional_Load();
					}
				}
			}
		}

		/// <summary>
		/// Dispatches committed values for the type column (0) and the file column (1) of an
		/// existing row.
		/// </summary>
		private void dataGridViewConv_CellValueChanged(object sender, DataGridViewCellEventArgs e) {
			if (Conv.AllowUpdates) {
				if ((ConvConfig.Files.Length == 0) || (dataGridViewConv.CurrentCell.RowIndex >= ConvConfig.Files.Length)  || (e.RowIndex == -1))
				{
					return;
				}
				if (dataGridViewConv.CurrentCell.RowIndex == ConvConfig.Files.Length)
				{
					if (ConvConfig.Files.Length >= Conv.MAXCONVFILES)
					{
						MessageBox.Show(String.Format(m_ResourceManager.GetString("MaxFiles"), Conv.MAXCONVFILES.ToString()), m_ResourceManager.GetString("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						return;
					}
					AddConvRow();
					return;
				}
				switch (dataGridViewConv.CurrentCell.ColumnIndex) {
					case 0:
						EditTypeConvRow();
						break;
					case 1:
						EditFileConvRow();
						break;

				}
			}
		}
		/// <summary>
		/// Double-clicking a file cell opens the editor.
		/// </summary>
		private void dataGridViewConv_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e) {
			if (Conv.AllowUpdates) {
				Conv.HasBeenClicked = true;
				if ((dataGridViewConv.CurrentCell.RowIndex >= ConvConfig.Files.Length) || (e.RowIndex == -1))
				{
					return;
				}
				switch (dataGridViewConv.CurrentCell.ColumnIndex) {
					case 1:
						EditConvClicked();
						break;
				}
			}
		}
		/// <summary>
		/// Right-click menu. On the new-row slot, Delete, Edit and Play are disabled and the
		/// selection moves to cell (0, 0). On any other row, that row's type cell is selected and
		/// the items are enabled.
		/// </summary>
		private void dataGridViewConv_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e) {
			if ((e.Button.Equals(MouseButtons.Right)) && Conv.AllowUpdates) {
				if (e.RowIndex == -1) {
					return;
				}
				dataGridViewConv.CurrentCell.Selected = false;
				if (e.RowIndex == ConvConfig.Files.Length) {
					this.toolStripMenuDelete.Enabled = false;
					this.toolStripMenuEdit.Enabled = false;
					this.toolStripMenuPlay.Enabled = false;
					dataGridViewConv[0, 0].Selected = true;
				}
				else {
					dataGridViewConv[0, e.RowIndex].Selected = true;
					this.toolStripMenuDelete.Enabled = true;
					this.toolStripMenuEdit.Enabled = true;
					this.toolStripMenuPlay.Enabled = true;
				}
				dataGridViewConv.EndEdit();
				contextMenuStrip_Conv.Show(Control.MousePosition);
			}
		}

		/// <summary>
		/// Stops playback, then deletes the current row after confirmation and recounts the total.
		/// </summary>
		private void toolStripMenuDelete_Click(object sender, System.EventArgs e) {
			if (!MainPlayer.isStopAll)
			{
				MainPlayer.stopAll();
			}
			DialogResult result = MessageBox.Show(m_ResourceManager.GetString("mDelete"), m_ResourceManager.GetString("Attention"), MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
			if (result.Equals(DialogResult.OK)) {
				DeletedConvRow(dataGridViewConv.CurrentCell.RowIndex);
				TotalConvCount();
			}
		}
		private void toolStripMenuEdit_Click(object sender, System.EventArgs e) {
			if (!MainPlayer.isStopAll)
			{
				MainPlayer.stopAll();
			}
			EditConvClicked();
		}
		/// <summary>
		/// Same toggle as the play column: stops a running playback or plays the current row.
		/// </summary>
		private void toolStripMenuPlay_Click(object sender, System.EventArgs e) {
			PlayConvClicked();
		}
	}
}
