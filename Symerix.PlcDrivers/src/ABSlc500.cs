using System;


namespace Symerix.PlcDrivers
{
	/// <summary>
	/// Allen Bradley SLC500 connection
	/// </summary>
	internal struct ABslc5ReadWriteCmd
	{
		/// <summary>
		/// Field order follows the request frame layout; reordering the fields changes the bytes
		/// sent.
		/// </summary>
		public byte          DST;     /* Destination Station Address */
		public byte          SRC;     /* Source Station Address */
		public byte          CMD;     /* Command ( 0x0F = typed ) */
		public byte          STS;     /* Status ( 0x00 in request ) */
		public ushort        TNS;     /* Transaction Value */
		public byte          FNC;     /* Function Code ( 0x0a = read, 0xaa = write )*/
		public byte          ByteSize;    /* Byte Size of the Data portion */
		public byte          FileNo;     /* File Number ( 0x03 ) page 5-26 */
		public byte          FileType;    /* File Type ()  */
		public byte          Element;     /* Element */
		public byte          SubElement;  /* Sub Element */
	}

	/// <summary>
	/// Header of the reply; it holds the status fields only, without data.
	/// </summary>
	internal struct  ABslc5ReadWriteReply
	{
		public byte         DST;		/* Destination Station Address */
		public byte         SRC;		/* Source Station Address */
		public byte         CMD;		/* Command ( 0x4F = typed ) */
		public byte         STS;		/* Status ( 0x00 in request ) */
		public ushort       TNS;		/* Transaction Value */
		/// <summary>
		/// The comment gives 0x00 as the value in a request.
		/// </summary>
		public short        EXT_STS;	/* Ext. Status ( 0x00 in request )*/
	}

		/// <summary>
		/// The XML names match the member names, so renaming a member without keeping its attribute
		/// name breaks stored files.
		/// </summary>
		[System.SerializableAttribute()]
		public enum PlcCmds {
			[System.Xml.Serialization.XmlEnumAttribute("NONE")]
			NONE,
			[System.Xml.Serialization.XmlEnumAttribute("READ_PLC_MEM")]
			READ_PLC_MEM,
			[System.Xml.Serialization.XmlEnumAttribute("WRITE_PLC_MEM")]
			WRITE_PLC_MEM,
			[System.Xml.Serialization.XmlEnumAttribute("READ_PLC_IR")]
			READ_PLC_IR,
			[System.Xml.Serialization.XmlEnumAttribute("WRITE_PLC_IR")]
			WRITE_PLC_IR,
			[System.Xml.Serialization.XmlEnumAttribute("READ_PLC_FLOAT")]
			READ_PLC_FLOAT,
			[System.Xml.Serialization.XmlEnumAttribute("WRITE_PLC_FLOAT")]
			WRITE_PLC_FLOAT,
			[System.Xml.Serialization.XmlEnumAttribute("READ_PLC_STRING")]
			READ_PLC_STRING,
			[System.Xml.Serialization.XmlEnumAttribute("WRITE_PLC_STRING")]
			WRITE_PLC_STRING,
			/// <summary>
			/// The SC_ commands have fixed numbers apart from the read/write series, so adding
			/// entries before them does not shift their values.
			/// </summary>
			[System.Xml.Serialization.XmlEnumAttribute("SC_STATUSWRITE")]
			SC_STATUSWRITE = 100,
			[System.Xml.Serialization.XmlEnumAttribute("SC_STATUSREAD")]
			SC_STATUSREAD = 101,
			[System.Xml.Serialization.XmlEnumAttribute("SC_BURN_CONSTANTS")]
			SC_BURN_CONSTANTS = 120,
			[System.Xml.Serialization.XmlEnumAttribute("SC_GETVERSION")]
			SC_GETVERSION = 121
		}

}
