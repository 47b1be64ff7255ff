/*
 * A typed DataSet whose three tables feed the sounder list and the two message grids. The two
 * message tables share one column layout through MessageDataTable and differ only in table name
 * and in the name of their row-adding method. Every row is added positionally, so the column order
 * set in each constructor is what values map to.
 */
namespace CalneTia
{
    using System;
    using System.Data;

    /// <summary>
    /// The typed data set behind the grids: the plugged sounders (USB_Devices) and the message
    /// rows of each family (ConvDataGridTable, AddDataGridTable).
    /// </summary>
    public class USBDeviceListDataSet : DataSet
    {
        public USB_DevicesDataTable USB_Devices { get; private set; }
        public ConvDataGridTableDataTable ConvDataGridTable { get; private set; }
        public AddDataGridTableDataTable AddDataGridTable { get; private set; }

        public USBDeviceListDataSet()
        {
            DataSetName = "USBDeviceListDataSet";
            USB_Devices = new USB_DevicesDataTable();
            ConvDataGridTable = new ConvDataGridTableDataTable();
            AddDataGridTable = new AddDataGridTableDataTable();
            // The tables are created first and then added in a fixed order, so Tables[0] to
            // Tables[2] are devices, Conv and Add.
            Tables.Add(USB_Devices);
            Tables.Add(ConvDataGridTable);
            Tables.Add(AddDataGridTable);
        }

        public class USB_DevicesDataTable : DataTable
        {
            public USB_DevicesDataTable() : base("USB_Devices")
            {
                // Column order matters: AddUSB_DevicesRow passes its values positionally, so Check
                // lands in the fifth column, the only bool one.
                foreach (string name in new[] { "DeviceVID", "DevicePID", "DevicePath", "DeviceID" }) Columns.Add(name, typeof(string));
                Columns.Add("Check", typeof(bool));
                foreach (string name in new[] { "DeviceType", "DeviceUID", "DeviceVersion", "NFiles", "TotalTime" }) Columns.Add(name, typeof(string));
            }

            /// <summary>
            /// The number of rows, the same as Rows.Count.
            /// </summary>
            public int Count { get { return Rows.Count; } }

            public DataRow AddUSB_DevicesRow(string DeviceVID, string DevicePID, string DevicePath, string DeviceID, bool Check, string DeviceType, string DeviceUID, string DeviceVersion, string NFiles, string TotalTime)
            {
                // Rows.Add with values fills the columns in order and returns the new row; the
                // values must convert to each column's type.
                return Rows.Add(DeviceVID, DevicePID, DevicePath, DeviceID, Check, DeviceType, DeviceUID, DeviceVersion, NFiles, TotalTime);
            }
        }

        /// <summary>One row a message: type, file, time, play tone, encoded, total size.</summary>
        public class MessageDataTable : DataTable
        {
            public MessageDataTable(string name) : base(name)
            {
                // Type, File and Time are strings, followed by the bools PlayTone and Encoded and
                // the string Total, in the order AddMessageRow passes them.
                foreach (string column in new[] { "Type", "File", "Time" }) Columns.Add(column, typeof(string));
                Columns.Add("PlayTone", typeof(bool));
                Columns.Add("Encoded", typeof(bool));
                Columns.Add("Total", typeof(string));
            }

            public int Count { get { return Rows.Count; } }

            /// <summary>
            /// Protected, so rows are added only through the two subclasses' named methods.
            /// </summary>
            protected DataRow AddMessageRow(string Type, string File, string Time, bool PlayTone, bool Encoded, string Total)
            {
                return Rows.Add(Type, File, Time, PlayTone, Encoded, Total);
            }
        }

        public class ConvDataGridTableDataTable : MessageDataTable
        {
            public ConvDataGridTableDataTable() : base("ConvDataGridTable") { }

            public DataRow AddConvDataGridTableRow(string Type, string File, string Time, bool PlayTone, bool Encoded, string Total)
            {
                return AddMessageRow(Type, File, Time, PlayTone, Encoded, Total);
            }
        }

        public class AddDataGridTableDataTable : MessageDataTable
        {
            public AddDataGridTableDataTable() : base("AddDataGridTable") { }

            public DataRow AddAddDataGridTableRow(string Type, string File, string Time, bool PlayTone, bool Encoded, string Total)
            {
                return AddMessageRow(Type, File, Time, PlayTone, Encoded, Total);
            }
        }
    }
}
