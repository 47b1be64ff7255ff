/*
 * Handles the language-tab context menu, writes Intel HEX (.INH32) images, and drives the
 * conventional and addressable device grids and the loading of conventional devices.
 * Right-clicking a conventional tab stores selectedLanguage and selectedType, and the clear and
 * rename handlers use them to edit both the tab caption and the matching entry in
 * MainDB.ConvLanguages or MainDB.AddLanguages. HEX generation starts from the DeviceList dialog's
 * callback. The UID picks a side, a config file with the suffix _HEX is built, and createIntelfile
 * combines it with the sound data through fill_file and end_file. A conventional load first sends
 * a 256-byte system block to every plugged device. It then builds one config file per checked
 * device and runs one LOADER per device on its own thread, while the UI thread pumps messages
 * until every thread ends. Conv.AllowUpdates is cleared during conventional page setup and
 * loading, and the conventional checkbox handler ignores clicks while it is false.
 */
namespace CalneTia
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.Drawing.Text;
	using System.Resources;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Windows.Forms;
	using System.Reflection;
    using System.Threading;
    using System.Text;
    using System.IO;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    #region StartFormClass
    public partial class StartForm : System.Windows.Forms.Form
	{
        #region MenuClickedEvents

        /// <summary>
        /// Handles event raised when user clears language
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void clearToolStripMenuItem_Click( object sender, System.EventArgs e )
        {
            // The confirmation text comes from the resource key mClear, and nothing changes unless
            // the user picks OK.
            DialogResult ResultClear =
                MessageBox.Show( m_ResourceManager.GetString( "mClear" ),
                m_ResourceManager.GetString( "Attention" ),
                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning );

            if ( ResultClear.Equals( DialogResult.OK ) ) 
            {
                try
                {
                    // selectedType and selectedLanguage are set when a tab is right-clicked, as in
                    // tabControlConv_MouseClick. A type that matches neither string leaves
                    // everything unchanged.
                    if ( selectedType.Equals( "Conventional" ) )
                    {
                        // The bounds check guards only the tab caption. Captions count down from
                        // the tab count: with 3 tabs, index 0 gets the default name plus 3 and
                        // index 2 gets the default name plus 1.
                        if ( selectedLanguage < tabControlConv.TabPages.Count )
                        {
                            tabControlConv.TabPages[ selectedLanguage ].Text =
                                m_ResourceManager.GetString( "DEFAULT_TAB_LANG_NAME" ) + " " +
                                ( tabControlConv.TabPages.Count - selectedLanguage ).ToString();
                        }
                        // This assignment sits outside the bounds check, so an index beyond
                        // ConvLanguages throws here. The catch below only logs the exception.
                        MainDB.ConvLanguages[ selectedLanguage ].LanguageName = "Language";
                    }
                    else if ( selectedType.Equals( "Addressable" ) )
                    {
                        if ( selectedLanguage < tabControlAdd.TabPages.Count )
                        {
                            tabControlAdd.TabPages[ selectedLanguage ].Text =
                                m_ResourceManager.GetString( "DEFAULT_TAB_LANG_NAME" ) + " " +
                                ( tabControlAdd.TabPages.Count - selectedLanguage ).ToString();
                        }
                        // Same as the conventional branch, using AddLanguages, where an
                        // out-of-range index also ends in the catch.
                        MainDB.AddLanguages[ selectedLanguage ].LanguageName = "Language";
                    }
                }
                catch
                {
                    // Any exception from either branch ends here, so the user sees no error
                    // message, only a debug log entry.
                    log.Debug("Clear Laguage TAB failure");
                }
            }
        }

        /// <summary>
        /// Handles event raised when user clears all languages
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void clearAllToolStripMenuItem_Click( object sender, System.EventArgs e )
        {
            DialogResult ResultClear =
                MessageBox.Show( m_ResourceManager.GetString( "mClearAll" ),
                m_ResourceManager.GetString( "Attention" ),
                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning );

            if ( ResultClear.Equals( DialogResult.OK ) )
            {
                // The loop bound is evaluated on every pass. It uses the addressable tab count
                // only when selectedType is Addressable, and the conventional count otherwise.
                // There is no try block, so a language array shorter than the tab count throws out
                // of the handler.
                for ( int i = 0; i < ( selectedType.Equals( "Addressable" ) ? tabControlAdd.TabCount : tabControlConv.TabCount ); i++ )
                {
                    if ( selectedType.Equals( "Conventional" ) )
                    {
                        // Same countdown numbering as the single clear: tab i of n tabs is named
                        // with n - i, so the first tab gets the highest number.
                        tabControlConv.TabPages[ i ].Text =
                        m_ResourceManager.GetString( "DEFAULT_TAB_LANG_NAME" ) + " " +
                        ( tabControlConv.TabPages.Count - i ).ToString();
                        MainDB.ConvLanguages[ i ].LanguageName = "Language";
                    }
                    else if ( selectedType.Equals( "Addressable" ) )
                    {
                        tabControlAdd.TabPages[ i ].Text =
                        m_ResourceManager.GetString( "DEFAULT_TAB_LANG_NAME" ) + " " +
                        ( tabControlAdd.TabPages.Count - i ).ToString();
                        MainDB.AddLanguages[ i ].LanguageName = "Language";
                    }
                }
            }
        }

        /// <summary>
        /// Handles event to rename language
        /// </summary>
        /// <param name="name"></param>
        private void setLangName( string name )
        {
            // An empty name leaves both the tab and the database unchanged. A null name throws
            // NullReferenceException here.
            if ( name.Equals( "" ) ) 
            {
                return;
            }
            if ( selectedType.Equals( "Conventional" ) )
            {
                // The caption and the database name are set together so the tab shows the stored
                // LanguageName. selectedLanguage is not range-checked in this method.
                tabControlConv.TabPages[ selectedLanguage ].Text = name;
                MainDB.ConvLanguages[ selectedLanguage ].LanguageName = name;
            }
            else if ( selectedType.Equals( "Addressable" ) )
            {
                tabControlAdd.TabPages[ selectedLanguage ].Text = name;
                MainDB.AddLanguages[ selectedLanguage ].LanguageName = name;
            }
        }

        /// <summary>
        /// Handles event raised when user selects renamesTAB
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void renameToolStripMenuItem_Click( object sender, System.EventArgs e )
        {
            // The three resource strings supply the prompt and the two button captions.
            // setLangName is the callback through which the dialog hands back the entered name.
            NameQuery frm = new NameQuery( m_ResourceManager.GetString( "PLEASERENAMETAB" ), m_ResourceManager.GetString( "OK" ), m_ResourceManager.GetString( "CANCEL" ) );
            frm.setFileName = new NameQuery.SetFileName( setLangName );
            frm.ShowDialog();

            // ShowDialog returns once the dialog closes. This loop then keeps pumping window
            // messages until the dialog object reports that it is disposed, so the handler does
            // not return before that.
            while ( !frm.IsDisposed ) 
            {
                Application.DoEvents();
            }            
        }

        /// <summary>
        /// Handles event raised when user selects generate .INH32
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void generateINH32ToolStripMenuItem_Click( object sender, System.EventArgs e )
        {
            // The dialog receives _Set_UID_VERSION_PATH as its SetData callback and calls it with
            // the chosen UID, version and output path. The HEX file is written from that callback.
            DeviceList deviceList = new DeviceList();
            deviceList.SetData = new DeviceList.Set_UID_VERSION_PATH( _Set_UID_VERSION_PATH );
            deviceList.ShowDialog();
        }
        /// <summary>
        /// Parses UID and sets the fileType for UID
        /// </summary>
        /// <param name="_UID"></param>
        /// <param name="_VERSION"></param>
        /// <param name="filePath"></param>
        private void _Set_UID_VERSION_PATH( int _UID, int _VERSION, string filePath )
        {
            // The lowest UID bit picks the side: an even UID builds from the addressable data and
            // an odd UID from the conventional data. UID and version are passed as two lowercase
            // hex digits; for example, UID 26 becomes 1a, which is even and therefore addressable.
            // LoadConvConfigFile turns the suffix _HEX into the file name configOUT_HEX.cfg, which
            // createIntelfile reads back.
            if ( ( _UID & 1 ) == 0 )
            {
                LoadAddConfigFile( string.Format( "{0:x2}", _VERSION ), string.Format( "{0:x2}", _UID ), "_HEX" );
                createIntelfile( "Addressable", Add.AddWorkplacePath, filePath );
            }
            else
            {
                LoadConvConfigFile( string.Format( "{0:x2}", _VERSION ), string.Format( "{0:x2}", _UID ), "_HEX" );
                createIntelfile( "Conventional", Conv.ConvWorkplacePath, filePath );
            }
        }

        /// <summary>
        /// Creates .INH32 file
        /// </summary>
        /// <param name="type"></param>
        /// <param name="configFilePath"></param>
        /// <param name="filepath"></param>
        private void createIntelfile( string type, string configFilePath, string filepath )
        {
            // File.Create truncates any existing file at filepath. The output is Intel HEX text:
            // the config bytes start at address 0, the sound data at 0x1000, and an end-of-file
            // record follows.
            FileStream streamOutput = File.Create( filepath );

            // The config must already exist as configOUT_HEX.cfg in the workplace folder, because
            // FileMode.Open throws if the file is not there.
            FileStream configStreamInput = new FileStream( configFilePath + "\\configOUT_HEX.cfg", FileMode.Open, FileAccess.Read );
            int iFilelen = Convert.ToInt32( configStreamInput.Length );
            byte[] configBuffer = new byte[ iFilelen ];
            configStreamInput.Read( configBuffer, 0, iFilelen );
            configStreamInput.Close();

            long address = fill_file( 0, configBuffer, iFilelen, ref streamOutput );
            // The byte count returned for the config is replaced here, so the sound data always
            // starts at 0x1000. fill_file splits that address into page 0 and offset 0x1000.
            address = 0x1000;
            byte nsounds = 0;
            // The language array of the chosen side is read directly, so its language and Files
            // order sets the order of the sounds in the image.
            DB.SounderConfig[] configToProcess;
            if ( type.Equals( "Addressable" ) )
            {
                configToProcess = MainDB.AddLanguages;
            }
            else
            {
                configToProcess = MainDB.ConvLanguages;
            }
            // This is one fixed 0x80000-byte (512 KiB) image holding every sound. It starts zeroed
            // and is written out in full, so the space after the last sound appears as 00 bytes.
            // Sounds totalling more than 0x80000 bytes throw IndexOutOfRangeException in the copy
            // loop.
            byte[] wavBuffer = new byte[ 0x80000 ];
            long wavpos = 0;
            for ( byte i = 0; i < configToProcess.Length; i++ )
            {
                for ( byte j = 0; j < configToProcess[ i ].Files.Length; j++ )
                {
                    nsounds++;
                    FileStream wavStreamInput;
                    // Default, generic or pathless items open temp.wav with FileMode.Create, which
                    // truncates the file to zero length. Such items therefore add no bytes to the
                    // image.
                    if ( configToProcess[ i ].Files[ j ].inputFilePath.Equals( "DEFAULT" ) || configToProcess[ i ].Files[ j ].FileType.Equals( "Generic_" ) || configToProcess[ i ].Files[ j ].inputFilePath.Equals( "" ) )
                    {
                        wavStreamInput = new FileStream( configFilePath + "temp.wav", FileMode.Create, FileAccess.ReadWrite );
                    }
                    else
                    {
                        // Encoded items read the file at encodedFilePath and other items read
                        // their input file. Both paths are relative to the workplace folder.
                        if ( configToProcess[ i ].Files[ j ].Encoded )
                        {
                            wavStreamInput = new FileStream( configFilePath + configToProcess[ i ].Files[ j ].encodedFilePath, FileMode.Open, FileAccess.Read );
                        }
                        else
                        {
                            wavStreamInput = new FileStream( configFilePath + configToProcess[ i ].Files[ j ].inputFilePath, FileMode.Open, FileAccess.Read );
                        }
                    }
                    iFilelen = Convert.ToInt32( wavStreamInput.Length );
                    byte[] tempBuffer = new byte[ iFilelen ];
                    wavStreamInput.Read( tempBuffer, 0, iFilelen );
                    short wavsample = 0;
                    // Only unencoded data is converted. Every byte pair from the start of the
                    // file, header included, is read as a little-endian 16-bit sample and gets
                    // 0x7FFF added with wrap-around. For example, 0x0000 becomes 0x7FFF, 0x0001
                    // becomes 0x8000 and 0x7FFF becomes 0xFFFE. A trailing odd byte is left as it
                    // is.
                    if ( !configToProcess[ i ].Files[ j ].Encoded )
                    {
                        for ( int pos = 0; pos <= iFilelen - 2; pos = pos + 2 )
                        {
                            wavsample = ( short ) ( ( tempBuffer[ pos ] | ( tempBuffer[ pos + 1 ] << 8 ) ) );
                            wavsample += 0x7FFF;
                            tempBuffer[ pos ] = ( byte ) wavsample;
                            tempBuffer[ pos + 1 ] = ( byte ) ( wavsample >> 8 );
                        }
                    }

                    // Sounds are packed back to back with no separators or padding. wavpos carries
                    // the running end across all languages and items.
                    for ( int pos = 0; pos < iFilelen; pos++ )
                    {
                        wavBuffer[ wavpos++ ] = tempBuffer[ pos ];
                    }
                    wavStreamInput.Close();
                    wavStreamInput.Dispose();
                }
            }
            // The whole 0x80000-byte buffer is emitted, not just the wavpos bytes that were
            // filled.
            address = fill_file( address, wavBuffer, wavBuffer.Length, ref streamOutput );
            // The end-of-file record has to follow the last data record before the stream is
            // closed.
            end_file( ref streamOutput );
            streamOutput.Close();
        }

		/// <summary>
		/// Fills input file
		/// </summary>
		/// <param name="StartAddress"></param>
		/// <param name="Buffer"></param>
		/// <param name="length"></param>
		/// <param name="StreamOutput"></param>
		/// <returns></returns>
		private long fill_file( long StartAddress, byte[] buffer, long length, ref FileStream streamOutput )
		{            
			// Writes buffer as Intel HEX records starting at StartAddress and returns the number
			// of bytes taken, which is length once the loop finishes. The upper 16 address bits go
			// out in type 04 (extended linear address) records and the lower 16 as each data
			// record's offset.
			long pos = 0;
			byte checksum = 0;

			// Example: StartAddress 0x1000 gives offset 0x1000 and page 0, while 0x12345 would
			// give offset 0x2345 and page 1.
			int offset = ( int ) StartAddress & 0xFFFF;
			int page = ( int ) ( StartAddress >> 16 ) & 0xFFFF;

			// The type 04 checksum adds 2 (byte count) + 4 (record type) = 6 plus both page bytes,
			// then takes the two's complement. For page 0, 6 becomes 0xFF - 6 = 0xF9, plus 1 =
			// 0xFA, giving the line :020000040000fa.
			checksum = ( byte ) ( 6 + ( ( byte ) ( page >> 8 ) & 0xFF ) + ( ( byte ) page & 0xFF ) );
			checksum = ( byte ) ( 0xFF - checksum );
			checksum++;

			streamOutput.Write( StrToByteArray( ":02000004" ), 0, 9 );
			// The x2 format gives lowercase hex digits, and each hex pair is written as two bytes.
			streamOutput.Write( StrToByteArray( string.Format( "{0:x2}", ( byte ) ( page >> 8 ) & 0xFF ) ), 0, 2 );
			streamOutput.Write( StrToByteArray( string.Format( "{0:x2}", ( byte ) page & 0xFF ) ), 0, 2 );
			streamOutput.Write( StrToByteArray( string.Format( "{0:x2}", checksum ) ), 0, 2 );
			streamOutput.Write( StrToByteArray( "\n" ), 0, 1 );
			// After this increment, page names the next 64 KiB block, which is used when the
			// offset wraps.
			page++;
			checksum = 0;

			// Each pass emits one record. The three branches choose between a full 32-byte record,
			// a record that ends exactly at 0xFFFF, and the final short record.
			while ( pos < length )
			{
				// A full 0x20-byte data record is written while more than 32 bytes remain and the
				// offset is below 0xFFDF. From 0x1000, the offset steps through 0x1000, 0x1020 and
				// so on up to 0xFFC0 in this branch.
				if ( ( ( length - pos ) > 32 ) && ( offset < ( 0xFFFF - 32 ) ) )
				{
					streamOutput.Write( StrToByteArray( ":20" ), 0, 3 );
					streamOutput.Write( StrToByteArray( string.Format( "{0:x2}", ( byte ) ( offset >> 8 ) & 0xFF ) ), 0, 2 );
					streamOutput.Write( StrToByteArray( string.Format( "{0:x2}", ( byte ) offset & 0xFF ) ), 0, 2 );
					streamOutput.Write( StrToByteArray( "00" ), 0, 2 );
					// The checksum starts from the byte count 32 plus both offset bytes, and
					// record type 00 adds nothing. Data bytes are then added with byte
					// wrap-around.
					checksum = ( byte ) ( 32 + ( ( byte ) offset & 0xFF ) + ( ( byte ) ( offset >> 8 ) & 0xFF ) );
					for ( int i = 0; i < 32; i++ )
					{
						if ( pos != length )
						{
							streamOutput.Write( StrToByteArray( string.Format( "{0:x2}", buffer[ pos ] ) ), 0, 2 );
							checksum += buffer[ pos++ ];
						}
						else
						{
							streamOutput.Write( StrToByteArray( "00" ), 0, 2 );
							checksum += 0;
						}
						offset++;
					}
					// This is the two's complement: a sum of 0x30 gives 0xFF - 0x30 = 0xCF, plus 1
					// = 0xD0, so all record bytes plus the checksum add to 0 modulo 256.
					checksum = ( byte ) ( 0xFF - checksum );
					checksum++;
					streamOutput.Write( StrToByteArray( string.Format( "{0:x2}", checksum ) ), 0, 2 );
					streamOutput.Write( StrToByteArray( "\n" ), 0, 1 );
				}
				else if ( ( ( length - pos ) > 32 ) && ( offset > ( 0xFFFF - 32 ) ) )
				{                    
					byte lenTemp = ( byte ) ( 0xFFFF - offset + 1 );
					streamOutput.Write( StrToByteArray( ":" ), 0, 1 );
					streamOutput.Write( StrToByteArray( string.Format( "{0:x2}", lenTemp ) ), 0, 2 );
					streamOutput.Write( StrToByteArray( string.Format( "{0:x2}", ( byte ) ( offset >> 8 ) & 0xFF ) ), 0, 2 );
					streamOutput.Write( StrToByteArray( string.Format( "{0:x2}", ( byte ) offset & 0xFF ) ), 0, 2 );
					streamOutput.Write( StrToByteArray( "00" ), 0, 2 );
					checksum = ( byte ) ( lenTemp + ( ( byte ) offset & 0xFF ) + ( ( byte ) ( offset >> 8 ) & 0xFF ) );
					for ( int i = 0; i < lenTemp; i++ )
					{
						if ( pos != length )
						{
							streamOutput.Write( StrToByteArray( string.Format( "{0:x2}", buffer[ pos ] ) ), 0, 2 );
							checksum += buffer[ pos++ ];
						}
						else
						{
							streamOutput.Write( StrToByteArray( "FF" ), 0, 2 );
							checksum += 0xFF;
						}
					}
					// The offset wraps to 0, and the type 04 record below moves the address to the
					// next 64 KiB page, so the data continues at page * 0x10000.
					offset = 0;
					checksum = ( byte ) ( 0xFF - checksum );
					checksum++;
					streamOutput.Write( StrToByteArray( string.Format( "{0:x2}", checksum ) ), 0, 2 );
					streamOutput.Write( StrToByteArray( "\n" ), 0, 1 );

					// Same checksum as the first address record: page 1 gives 6 + 1 = 7, 0xFF - 7
					// = 0xF8, plus 1 = 0xF9.
					checksum = ( byte ) ( 6 + ( ( byte ) ( page >> 8 ) & 0xFF ) + ( ( byte ) page & 0xFF ) );
					checksum = ( byte ) ( 0xFF - checksum );
					checksum++;

					streamOutput.Write( StrToByteArray( ":02000004" ), 0, 9 );
					streamOutput.Write( StrToByteArray( string.Format( "{0:x2}", ( byte ) ( page >> 8 ) & 0xFF ) ), 0, 2 );
					streamOutput.Write( StrToByteArray( string.Format( "{0:x2}", ( byte ) page & 0xFF ) ), 0, 2 );
					streamOutput.Write( StrToByteArray( string.Format( "{0:x2}", checksum ) ), 0, 2 );
					streamOutput.Write( StrToByteArray( "\n" ), 0, 1 );
					page++;
					checksum = 0;
				}
				else if ( ( length - pos ) <= 32 )
				{                    
					// The last record carries the remaining 1 to 32 bytes at the current offset,
					// and pos then reaches length, which ends the loop. For example, 40 bytes from
					// offset 0 give a full record at 0x0000, then this branch writes 8 bytes at
					// 0x0020. A length of 0 never enters the loop, leaving only the address
					// record.
					byte lenTemp = ( byte ) ( length - pos );
					streamOutput.Write( StrToByteArray( ":" ), 0, 1 );
					streamOutput.Write( StrToByteArray( string.Format( "{0:x2}", lenTemp ) ), 0, 2 );
					streamOutput.Write( StrToByteArray( string.Format( "{0:x2}", ( byte ) ( offset >> 8 ) & 0xFF ) ), 0, 2 );
					streamOutput.Write( StrToByteArray( string.Format( "{0:x2}", ( byte ) offset & 0xFF ) ), 0, 2 );
					streamOutput.Write( StrToByteArray( "00" ), 0, 2 );
					checksum = ( byte ) ( lenTemp + ( ( byte ) offset & 0xFF ) + ( ( byte ) ( offset >> 8 ) & 0xFF ) );
					for ( int i = 0; i < lenTemp; i++ )
					{
						if ( pos != length )
						{
							streamOutput.Write( StrToByteArray( string.Format( "{0:x2}", buffer[ pos ] ) ), 0, 2 );
							checksum += buffer[ pos++ ];
						}
					}
					checksum = ( byte ) ( 0xFF - checksum );
					checksum++;
					streamOutput.Write( StrToByteArray( string.Format( "{0:x2}", checksum ) ), 0, 2 );
					streamOutput.Write( StrToByteArray( "\n" ), 0, 1 );
				}
			}

            return pos;
		}

		/// <summary>
		/// Ends .INH32 file
		/// </summary>
		/// <param name="streamOutput"></param>
		private void end_file( ref FileStream streamOutput )
		{
			// This is the standard Intel HEX end-of-file record: length 0, address 0, type 01 and
			// checksum 0xFF. The 12 bytes include the line feed.
			streamOutput.Write( StrToByteArray( ":00000001FF\n" ), 0, 12 );
		}

		#endregion        
        /// <summary>
		/// Displays Help content
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        private void StartForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // F1 runs the same code as the Help contents menu item, passing the key event
            // arguments through as the event arguments.
            if ( e.KeyCode.Equals( Keys.F1) )
            {
                contentsToolStripMenuItem_Click(sender, e);
            }
        }
        #region CommonMethods

        /// <summary>
		/// Writes to event log
		/// </summary>
		/// <param name="message"></param>
		private void WriteToEventLog( string message )
		{
			// Writes to the source GFE in the log gfe and registers the source on first use.
			// Registering an event source needs administrative rights, so CreateEventSource can
			// throw when the program runs without them.
			string cs_EventLog = "GFE";
			if ( !EventLog.SourceExists( cs_EventLog ) )
			{
				EventLog.CreateEventSource( cs_EventLog , "gfe" );
			}
			EventLog.WriteEntry( cs_EventLog , message , EventLogEntryType.Information );
		}

		#endregion CommonMethods

		#region ConventionalCode

		/// <summary>
		/// Handles event raised when page is loaded 
		/// </summary>
		public void Conventional_Load()
		{
            // AllowUpdates stays false while the page is set up, so the conventional checkbox
            // handler ignores clicks until it is set back to true at the end.
            Conv.AllowUpdates = false;
            dataGridViewConv.Enabled = false;
            FileInfo loadFileInfo = new FileInfo(MainDB.WorkspacePath);
            // The work folder is named after the workspace file with a leading underscore and the
            // last four characters removed. For example, a file proj.xyz in folder D gives
            // D\_proj.
            DirectoryInfo loadDir = new DirectoryInfo(loadFileInfo.DirectoryName + "\\_" + loadFileInfo.Name.Remove(loadFileInfo.Name.Length - 4));
            loadDir.CreateSubdirectory("ConventionalConfig\\System");
            // The path keeps a trailing backslash, so later code appends file names to it
            // directly.
            Conv.ConvWorkplacePath = loadFileInfo.DirectoryName + "\\_" + loadFileInfo.Name.Remove(loadFileInfo.Name.Length - 4) + "\\ConventionalConfig\\System\\";
            Conv.transparentImage = new Bitmap( 20, 20 );
            // The Graphics object is disposed right after filling, which leaves only the
            // transparent 20x20 bitmap in Conv.transparentImage.
            Graphics g = Graphics.FromImage( Conv.transparentImage );
            g.FillRectangle( Brushes.Transparent, 0, 0, 20, 20 );
            g.Dispose();

            // The grid is filled before HasBeenClicked is reset and before updates are allowed
            // again.
            LoadConvInitDataToGrid();
            Conv.HasBeenClicked = false;
            Conv.AllowUpdates = true;            
        }

		/// <summary>
		/// Method:UpdateConvUSB 
		/// Description: This method refresh the USB data to be displayed in the Grid
		/// </summary>        
		public void UpdateConvUSB()
		{
			// Counts the checked and the total conventional devices to detect whether the plugged
			// set or its selection changed since the grid was last built.
			int checkedItems = 0;
            int iTotalItems = 0;
			foreach ( DB.USBDevice _USB in MainDB.PluggedSounders )
			{
				if ( _USB.DeviceCheck && _USB.DeviceClass == "Conventional" )
				{
					checkedItems++;
				}
                if ( _USB.DeviceClass == "Conventional" )
                {
                    iTotalItems++;
                }
			}
            dataGridViewConv.Enabled = true;
            DataGridViewCellStyle alterStyle = new DataGridViewCellStyle();
            alterStyle.BackColor = Color.FromArgb(237,243,254);
            USBDataGridView_Conv.AlternatingRowsDefaultCellStyle = alterStyle;
            // The grid is rebuilt only when the checked count differs from Conv.CheckedDevices or
            // the conventional count differs from the table's row count. A device swap that keeps
            // both counts leaves the old rows in place.
            if ( Conv.CheckedDevices != checkedItems || iTotalItems != uSBDeviceListDataSet_Conv.USB_Devices.Count )
            {                
                Conv.CheckedDevices = checkedItems;
                uSBDeviceListDataSet_Conv.USB_Devices.Clear();
                foreach ( DB.USBDevice _USB in MainDB.PluggedSounders )
                {
                    if ( _USB.DeviceClass == "Conventional" )
                    {
                        // Rows are added in PluggedSounders order, which the checkbox handler
                        // relies on to map a grid row back to its device. The UID column shows the
                        // text of the resource UID_<uid>.
                        uSBDeviceListDataSet_Conv.USB_Devices.AddUSB_DevicesRow(
                            _USB.USBVID,
                            _USB.USBPID,
                            _USB.USBPath,
                            _USB.USBDeviceID,
                            _USB.DeviceCheck,
                            m_ResourceManager.GetString( "UID_" + _USB.DeviceUID ),
                            _USB.DeviceUID,
                            _USB.DeviceVersion,
                            _USB.DeviceNFiles,
                            "0" );
                        // The resource Version<version> holds a memory size as text.
                        // ConvConfig.MinMemSize keeps the smallest size over the listed devices
                        // and is not reset before the loop. A version with no resource sets it to
                        // MaximumMemorySizeValue, replacing any smaller value found earlier.
                        // Non-numeric resource text makes long.Parse throw FormatException.
                        string resource = m_ResourceManager.GetString( "Version" + _USB.DeviceVersion );
                        if ( resource != null )
                        {
                            if ( long.Parse( resource ) < ConvConfig.MinMemSize )
                            {
                                ConvConfig.MinMemSize = long.Parse( resource );
                            }
                        }
                        else
                        {
                            ConvConfig.MinMemSize = MaximumMemorySizeValue;
                        }
                    }
                }
                // if the selection changes, update the length associated with each language
                foreach ( DB.SounderConfig _confLan in MainDB.ConvLanguages )
                {
                    // 0x80000000 marks a language whose size limit is still unset, and such a
                    // language gets MaximumMemorySizeValue.
                    if ( _confLan.MinMemSize == 0x80000000 )
                    {
                        _confLan.MinMemSize = MaximumMemorySizeValue;
                    }
                }
            }
            // Loading is blocked when no conventional device is listed or when load threads are
            // still registered in Conv.Threads.
            if ( uSBDeviceListDataSet_Conv.USB_Devices.Count == 0 ||
                ( Conv.Threads != null && Conv.Threads.Count > 0 ) )
            {
                buttonLoadConv.Enabled = false;
            }
            else
            {
                buttonLoadConv.Enabled = true;
            }
		}

		/// <summary>
		/// Handles event raised when user selects checkbox in the datagrid
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void uSB_DevicesDataGridView_Conv_CellContentClick( object sender, DataGridViewCellEventArgs e )
		{
			// Only clicks on column 1, the check box, are handled, and only while AllowUpdates is
			// true. The header row has index -1 and is ignored.
			if ( Conv.AllowUpdates && e.ColumnIndex == 1 )
			{
                if ( e.RowIndex == -1 )
                {
                    return;
                }
				// Grid rows list only conventional devices in PluggedSounders order. The row index
				// is therefore matched against a counter of conventional devices while loopPos
				// tracks the array index. Example: for [addressable, conventional, conventional],
				// row 1 maps to PluggedSounders[2].
				int iCount = 0;
				int loopPos = 0;
				foreach ( DB.USBDevice _USB in MainDB.PluggedSounders )
				{
					if ( _USB.DeviceClass == "Conventional" )
					{
						if ( iCount++ == e.RowIndex )
						{
							// The new state is written through the array index and mirrored into
							// the cell, so the grid and the device list agree.
							MainDB.PluggedSounders[ loopPos ].DeviceCheck = !_USB.DeviceCheck;							
							USBDataGridView_Conv.Rows[ e.RowIndex ].Cells[ 1 ].Value = ( MainDB.PluggedSounders[ loopPos ].DeviceCheck );
						}
					}
					loopPos++;
				}
			}
		}

		/// <summary>
        /// Restores the play image on the play button when playing all languages stops
		/// </summary>
        /// <param name="keycode"></param>
        private void ReplaceConvStringPlayAll( string keycode )
        {
            // Only the PLAYALL key restores the play image, and other keys are ignored. The image
            // is read from the embedded resource on every call.
            if ( keycode.Equals( "PLAYALL" ) )
            {
                Image playImg = Image.FromStream( Assembly.GetExecutingAssembly().GetManifestResourceStream( "CalneTia.Resources.playDataGrid.png" ) );
                buttonPlayConv.Image = playImg;
            }
        }
		/// <summary>
		/// Handles event raised when user clicks Play button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buttonPlayConv_Click( object sender, System.EventArgs e )
        {
            // The button toggles: a click while something is playing stops everything and does
            // nothing else.
            if ( MainPlayer.IsPlaying() )
            {
                MainPlayer.stopAll();
                return;
            }
            // Any earlier playback is stopped before the list starts.
            if (!MainPlayer.isStopAll)
			{
				MainPlayer.stopAll();
			}
            DB.SounderConfig.SoundItem[] sndItm = ConvConfig.Files;
            int nItems = ConvConfig.Files.Length;
            // Playback starts at index 1, so Files[0] is not played here. The stop image is shown
            // while items play, and ReplaceConvStringPlayAll is the callback given to the player
            // to put the play image back.
            for(int i = 1; i < nItems; i++)
            {
                Image stopImg = Image.FromStream( Assembly.GetExecutingAssembly().GetManifestResourceStream( "CalneTia.Resources.stopDataGrid.png" ) );
                buttonPlayConv.Image = stopImg;
                // A Repeat value of 3 means play forever. The item is started again after each
                // pass until isStopAll becomes true, and the items after it are never reached.
                if ( sndItm[i].Repeat == 3 ) //Infinite
                {
                    do
                    {
                        AuxiliaryConvPlay( sndItm, i, "PLAYALL", new Player.StoppedFile(ReplaceConvStringPlayAll) );
                        Application.DoEvents();
                    }
                    while ( !MainPlayer.isStopAll );
                    return;
                }
                AuxiliaryConvPlay(sndItm, i, "PLAYALL", new Player.StoppedFile(ReplaceConvStringPlayAll));
				if (MainPlayer.isStopAll)
				{
					//if this is reached, the user has clicked the stop button,
					return;
				}
            }
			// After the last item the player is stopped, unless that has already happened.
			if (!MainPlayer.isStopAll)
			{
				MainPlayer.stopAll();
			}
        }

		/// <summary>
		/// Handles event raised when user clicks Load button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buttonLoadConv_Click( object sender, System.EventArgs e )
		{
			// The timer, the Load button, the button text and grid updates all change for the
			// whole load. Each early return below restores all four together.
			byte block = 0;
            byte[] systemBuffer = new byte[ 256 ];
            timer1.Enabled = false;
			buttonLoadConv.Enabled = false;
            Conv.AllowUpdates = false;
			buttonLoadConv.Text = m_ResourceManager.GetString( "ButtonLoading" );
            // A language index of 0, or one above the language count, is replaced by a
            // single-language setting before the structure is serialized.
            if ( SystemInformation.Language == 0 || SystemInformation.Language > SystemInformation.nLanguages )
            {
                SystemInformation.Language = 1;
                SystemInformation.nLanguages = 1;
            }
			// This pass covers every plugged device, whatever its class or check state, and sends
			// each one the system block before any config is built.
			for ( int deviceIndex = 0; deviceIndex < MainDB.PluggedSounders.Length; deviceIndex++ )
			{
                DB.USBDevice _USB = MainDB.PluggedSounders[ deviceIndex ];
				for ( int i = 0; i < VersionsDB.VersionTable.Length; i++ )
				{                    
					// DeviceVersion is parsed as base 16, and version n is checked against
					// VersionTable[n - 1], e.g. "0a" is 10 and uses entry 9. A table memory equal
					// to TotalSize already counts as exceeded. The load stops for every device,
					// not just the one reported.
					if ( Convert.ToInt32( _USB.DeviceVersion, 16 ).Equals( i + 1 ) && VersionsDB.VersionTable[ i ].Memory <= ConvConfig.TotalSize)
					{
                        System.Windows.Forms.MessageBox.Show(m_ResourceManager.GetString("DeviceID") +
                        " " + _USB.USBDeviceID.ToString() + " " +
                        m_ResourceManager.GetString("MemoryExceeded") + " " +
                        (VersionsDB.VersionTable[i].Memory / 1000).ToString() + " KBytes",
						m_ResourceManager.GetString( "Attention" ), MessageBoxButtons.OK, MessageBoxIcon.Warning );

                        buttonLoadConv.Text = m_ResourceManager.GetString( "ButtonLoad" );
                        buttonLoadConv.Enabled = true;
                        Conv.AllowUpdates = true;
                        timer1.Enabled = true;
                        return;
                    }
                }
                // SystemInformation is serialized into a 256-byte block. Bytes past the serialized
                // length are padded with 0xFF, and anything past 256 bytes is dropped.
                byte[] sysinfobuffer = RawSerialize( SystemInformation );
                for ( int j = 0; j < 256; j++ )
                {
                    if ( j < sysinfobuffer.Length )
                    {
                        systemBuffer[ j ] = sysinfobuffer[ j ];
                    }
                    else
                    {
                        systemBuffer[ j ] = 0xFF;
                    }
                }
                block = 0;
                byte[] TxCdcBuf = new byte[ 64 ];
                byte[] RxCdcBuf = new byte[ 64 ];
                byte[] structKey = new byte[ 5 ];
                byte keyLength = 4;
                byte srcLength = 0;
                byte destLength = 0;
                structKey[0]=Convert.ToByte('S');
                structKey[1]=Convert.ToByte('S');
                structKey[2]=Convert.ToByte('Y');
                structKey[3]=Convert.ToByte('S');
                
                // The dummy exchange comes before the ID query. A device that answers the query
                // gets the block under the 4-byte key 'S','S','Y','S', with the fifth key byte left
                // at 0. Otherwise the block goes out through Transmitt with 5.
                usbMainInterface.GFEProtocol_SendDummy(srcLength, ref TxCdcBuf, destLength, ref RxCdcBuf, deviceIndex);
                if (usbMainInterface.GFEProtocol_GetID(srcLength, ref TxCdcBuf, destLength, ref RxCdcBuf, deviceIndex) )
                {
                    usbMainInterface.GFEProtocol_SendDataStruct(  ref systemBuffer, systemBuffer.Length, ref structKey, keyLength, deviceIndex);
                }
                else 
                {
                    usbMainInterface.Transmitt(5, ref block, ref systemBuffer, systemBuffer.Length, deviceIndex);
                }
				Application.DoEvents();
			}

			// After a 20 ms pause, any threads left from an earlier load are aborted and joined
			// before a new list is started.
			Thread.Sleep( 20 );
            if(Conv.Threads != null && Conv.Threads.Count>0)
            {
                foreach(Thread loadeThread in Conv.Threads)
                {
                    loadeThread.Abort();
                    loadeThread.Join();
                }
                Conv.Threads.Clear();
            }
            Conv.Threads = new ArrayList();
			// Playback is stopped before the device loads begin.
			if (!MainPlayer.isStopAll)
			{
				MainPlayer.stopAll();
			}
			// i1 counts the threads started, so Conv.Threads[i1] is the thread just added to the
			// fresh list.
			int i1 = 0;
            foreach ( DB.USBDevice _USB in MainDB.PluggedSounders )
            {
                if ( _USB.DeviceCheck && _USB.DeviceClass == "Conventional" )
                {
                    // Each checked conventional device gets its own config file named with its USB
                    // device ID, built from the current conventional language data.
                    LoadConvConfigFile( _USB.DeviceVersion, _USB.DeviceUID, _USB.USBDeviceID );
                    // Each thread copies this thread's UI culture so the loader shows the same
                    // resource language. Each LOADER receives the device, the language list and
                    // the workplace path.
                    Conv.Threads.Add( new Thread( new ParameterizedThreadStart( RunConvThread ) ));
                    ( ( Thread )Conv.Threads[ i1 ] ).CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
                    ( ( Thread )Conv.Threads[ i1 ] ).Start( new LOADER( _USB, MainDB.ConvLanguages, Conv.ConvWorkplacePath ) );
                    i1++;
                }
			}
            // With no checked conventional device, the user is warned and the same state as the
            // memory-check exit is restored.
            if ( i1 == 0 )
            {
                MessageBox.Show(
                    m_ResourceManager.GetString( "SelectDevices" ),
				m_ResourceManager.GetString( "Attention" ), MessageBoxButtons.OK, MessageBoxIcon.Warning );

                buttonLoadConv.Text = m_ResourceManager.GetString( "ButtonLoad" );
                buttonLoadConv.Enabled = true;
                Conv.AllowUpdates = true;
                timer1.Enabled = true;
                return;
            }
            // The UI thread spins on Application.DoEvents until every loader thread ends, which
            // keeps the window responsive. A RunConvThread thread ends only after its LOADER is
            // disposed.
            foreach ( Thread _thread in Conv.Threads )
            {
                while ( _thread.IsAlive )
                {
                    Application.DoEvents();
                }
            }
            // The thread list is cleared before UpdateConvUSB runs, so that method can enable the
            // Load button again.
            Conv.Threads.Clear();
            buttonLoadConv.Text = m_ResourceManager.GetString( "ButtonLoad" );
            buttonLoadConv.Enabled = true;
            Conv.AllowUpdates = true;
            Application.DoEvents();
            UpdateConvUSB();
            LoadUSB_DB();
            timer1.Enabled = true;

		}

        /// <summary>
        /// Executes thread that loads conventional device
        /// </summary>
        /// <param name="obj"></param>
        private static void RunConvThread( object obj )
        {
            (( LOADER )obj).Show();
            (( LOADER )obj).Upload();
            // Show and Upload run on this worker thread. The loop pumps this thread's messages
            // until the LOADER form is disposed, and that is what ends the thread
            // buttonLoadConv_Click waits on.
            while ( !(( LOADER )obj).IsDisposed )
            {
                Application.DoEvents();
            }
        }

		/// <summary>
		/// Builds the conventional configuration file for the target device from the database
		/// </summary>
		/// <param name="_Version"></param>
		/// <param name="_UID"></param>
        /// <param name="USB_UID"></param>
        private void LoadConvConfigFile( string _Version, string _UID, string USB_UID )
		{
            // Sound items of all conventional languages are flattened in language order, and that
            // order is the order written to the config.
            ArrayList files = new ArrayList();
            int nsounds = 0;
            foreach ( DB.SounderConfig _conf in MainDB.ConvLanguages )
            {
                foreach ( DB.SounderConfig.SoundItem _itm in _conf.Files )
                {
                    files.Add( _itm );
                    nsounds++;
                }
            }
            
			// The flags are written into the items themselves. SoundItem members are assigned
			// through casts from the ArrayList, which requires a reference type, so the entries in
			// MainDB.ConvLanguages change as well.
			for ( int i = 0; i < nsounds; i++ )
			{
                // ConfigByte2 bit 1 (0x2) mirrors Encoded. The mask ~0x2 & 0xFF is 0xFD, which
                // clears only that bit.
                if ( ( ( DB.SounderConfig.SoundItem )files[ i ] ).Encoded ) 
                {
                    ( ( DB.SounderConfig.SoundItem )files[ i ] ).ConfigByte2 |= 0x2;
                }else {
                    ( ( DB.SounderConfig.SoundItem )files[ i ] ).ConfigByte2 &= ( ~0x2 & 0xFF );
                }
                
                // ConfigByte2 bit 0 (0x1) mirrors PlayTone. ConfigByte1 keeps its upper six bits
                // and takes Repeat & 3 in the low two; for example, 0xA5 with Repeat 3 becomes
                // 0xA4 | 3 = 0xA7, and Repeat 5 stores 1.
                if ( ( ( DB.SounderConfig.SoundItem )files[ i ] ).PlayTone )
                {
                    ( ( DB.SounderConfig.SoundItem )files[ i ] ).ConfigByte2 |= 0x1;
                }
                else
                {
                    ( ( DB.SounderConfig.SoundItem )files[ i ] ).ConfigByte2 &= ( ~0x1 & 0xFF );
                }
                ( ( DB.SounderConfig.SoundItem )files[ i ] ).ConfigByte1 &= ( 0xFC );
                ( ( DB.SounderConfig.SoundItem )files[ i ] ).ConfigByte1 |= ( ( byte )( ( ( DB.SounderConfig.SoundItem )files[ i ] ).Repeat  & 0x03 ));
			}
            // With USB_UID set to _HEX this yields configOUT_HEX.cfg for HEX generation, and
            // device loads pass the USB device ID instead.
            string configFileOutNameBin = Conv.ConvWorkplacePath + "\\configOUT" + USB_UID + ".cfg";
            RecordConfigFile(configFileOutNameBin, _Version, 0xFF, _UID, files.Count, files);
		}
		
		/// <summary>
        /// Handles event raised when user right clicks on TAB
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tabControlConv_MouseClick( object sender, System.Windows.Forms.MouseEventArgs e )
		{
			// Only right-clicks open the language menu. The tab under the pointer becomes
			// selectedLanguage with type Conventional, which the clear and rename handlers use as
			// the index into both tabControlConv and MainDB.ConvLanguages.
			if ( e.Button.Equals( MouseButtons.Right ) )
			{
				for ( int i = 0; i < tabControlConv.TabCount; i++ )
				{
					if ( tabControlConv.GetTabRect( i ).Contains( e.Location ) )
					{
						selectedLanguage = i;
                        selectedType = "Conventional";
						contextMenuStripLanguage.Show( Control.MousePosition );
					}
				}
			}
		}

		/// <summary>
		/// Handles event raised when cursor is moved over play button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buttonPlayConv_MouseEnter( object sender, EventArgs e )
		{
			// The hand cursor is set on the whole form, and buttonPlayConv_MouseLeave restores the
			// default cursor.
			this.Cursor = Cursors.Hand;
		}

		/// <summary>
		/// Handles event raised when cursor is moved out of play button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buttonPlayConv_MouseLeave( object sender, EventArgs e )
		{
			this.Cursor = Cursors.Default;
		}

		#endregion ConventionalCode
		#region Addressable

		/// <summary>
		/// Handles event raised when page is loaded 
		/// </summary>
		public void Addressable_Load()
		{
            // Sets up the addressable page the same way as Conventional_Load, using an
            // AddressableConfig\System folder. Add.AllowUpdates is only set, to true, at the end.
            dataGridViewAdd.Enabled = false;
            FileInfo loadFileInfo = new FileInfo(MainDB.WorkspacePath);
            DirectoryInfo loadDir = new DirectoryInfo(loadFileInfo.DirectoryName + "\\_" + loadFileInfo.Name.Remove(loadFileInfo.Name.Length - 4));
            loadDir.CreateSubdirectory("AddressableConfig\\System");
            Add.AddWorkplacePath = loadFileInfo.DirectoryName + "\\_" + loadFileInfo.Name.Remove(loadFileInfo.Name.Length - 4) + "\\AddressableConfig\\System\\";
            Add.transparentImage = new Bitmap( 20, 20 );
            Graphics g = Graphics.FromImage( Add.transparentImage );
            g.FillRectangle( Brushes.Transparent, 0, 0, 20, 20 );
            g.Dispose();

            // UpdateAddAll fills the addressable page before HasBeenClicked is reset.
            UpdateAddAll();
            Add.HasBeenClicked = false;
            Add.AllowUpdates = true;  

		}

		/// <summary>
		/// Method:UpdateAddUSB 
		/// Description: This method refresh the USB data to be displayed in the Grid
		/// </summary>        
		public void UpdateAddUSB()
		{
			// Same refresh rules as UpdateConvUSB, applied to addressable devices,
			// AddConfig.MinMemSize and MainDB.AddLanguages.
			int checkedItems = 0;
            int iTotalItems = 0;
			foreach ( DB.USBDevice _USB in MainDB.PluggedSounders )
			{
				if ( _USB.DeviceCheck && _USB.DeviceClass == "Addressable" )
				{
					checkedItems++;
				}
                if ( _USB.DeviceClass == "Addressable" )
                {
                    iTotalItems++;
                }
			}
            dataGridViewAdd.Enabled = true;
            DataGridViewCellStyle alterStyle = new DataGridViewCellStyle();
            alterStyle.BackColor = Color.FromArgb(237,243,254);
            USBDataGridView_Add.AlternatingRowsDefaultCellStyle = alterStyle;

            // The rows are rebuilt only when the checked or the total addressable count has
            // changed.
            if ( Add.CheckedDevices != checkedItems || iTotalItems != uSBDeviceListDataSet_Add.USB_Devices.Count )
            {                
                Add.CheckedDevices = checkedItems;
                uSBDeviceListDataSet_Add.USB_Devices.Clear();
                foreach ( DB.USBDevice _USB in MainDB.PluggedSounders )
                {
                    if ( _USB.DeviceClass == "Addressable" )
                    {
                        uSBDeviceListDataSet_Add.USB_Devices.AddUSB_DevicesRow(
                            _USB.USBVID,
                            _USB.USBPID,
                            _USB.USBPath,
                            _USB.USBDeviceID,
                            _USB.DeviceCheck,
                            m_ResourceManager.GetString( "UID_" + _USB.DeviceUID ),
                            _USB.DeviceUID,
                            _USB.DeviceVersion,
                            _USB.DeviceNFiles,
                            "0" );
                        // AddConfig.MinMemSize keeps the smallest size found, and a version with
                        // no resource resets it to MaximumMemorySizeValue.
                        string resource = m_ResourceManager.GetString( "Version" + _USB.DeviceVersion );
                        if ( resource != null )
                        {
                            if ( long.Parse( resource ) < AddConfig.MinMemSize )
                            {
                                AddConfig.MinMemSize = long.Parse( resource );
                            }
                        }
                        else
                        {
                            AddConfig.MinMemSize = MaximumMemorySizeValue;
                        }
                    }
                }
                // if the selection changes, update the length associated with each language
                foreach ( DB.SounderConfig _confLan in MainDB.AddLanguages )
                {
                    // The 0x80000000 unset marker becomes MaximumMemorySizeValue, as on the
                    // conventional side.
                    if ( _confLan.MinMemSize == 0x80000000 )
                    {
                        _confLan.MinMemSize = MaximumMemorySizeValue;
                    }
                }
            }
            // The button is disabled when there are no addressable rows or while Add.Threads holds
            // threads.
            if ( uSBDeviceListDataSet_Add.USB_Devices.Count == 0 ||
                ( Add.Threads != null && Add.Threads.Count > 0 ) )
            {
                buttonLoadAdd.Enabled = false;
            }
            else
            {
                buttonLoadAdd.Enabled = true;
            }
		}

		/// <summary>
		/// Handles event raised when user selects checkbox in the datagrid
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void USBDataGridView_Add_CellContentClick( object sender, DataGridViewCellEventArgs e )
		{
			// Same row-to-device mapping as the conventional handler, counting only addressable
			// devices so the grid row index matches the device's place in PluggedSounders.
			if ( Add.AllowUpdates && e.ColumnIndex == 1 )
			{
                if ( e.RowIndex == -1 )
                {
                    return;
                }
				int iCount = 0;
				int loopPos = 0;
				foreach ( DB.USBDevice _USB in MainDB.PluggedSounders )
				{
					if ( _USB.DeviceClass == "Addressable" )
					{
						if ( iCount++ == e.RowIndex )
						{
							MainDB.PluggedSounders[ loopPos ].DeviceCheck = !_USB.DeviceCheck;							
							USBDataGridView_Add.Rows[ e.RowIndex ].Cells[ 1 ].Value = ( MainDB.PluggedSounders[ loopPos ].DeviceCheck );
						}
					}
					loopPos++;
				}
			}
		}
		#endregion Addressable
	}
	#endregion StartFormClass
}
