/*
 * Defines the byte codes shared by the protocol classes: parameter calculation methods, parameter
 * states, the device type codes that Response messages carry and that configuration entries are
 * keyed by, and message ids, whose numbering also indexes the bits of Device.MsgCode.
 */
using System;

namespace ZalveFen
{
    public partial class TPv3
    {

		// Resultant calculation method
		public enum Calc : byte {
			/// <summary>
			/// Parameter.Calc holds one of these as a byte, and CalcStr shows the member name.
			/// </summary>
			Linear		= 0x00,			
			Square		= 0x01,
			SigmaI1I2	= 0x02,
			TempTab		= 0x03,
			FixedTab = 0xFF		
		};

        /* Parameter settings
		 *	[3:0] - calculations
		 *		0x0 = Linear           	 
		 *		0x1 = Square              	
		 *		0x2 = Modulation sigma
		 *		0x3 = Temperature table
		 *		
		 *	[7:4] - current state
		 *		0x0 = OK
		 *		0x1 = Less than minimum
		 *		0x2 = Greater than maximum
         *		
		 *	[7:5] - current state + inactive signaling
		 *		0x3 = Blocking activated
		 */
        // ParState
        public enum ParState : byte
        {
            PAR_STATE_OK = 0x00,
            PAR_STATE_LESS_MIN = 0x01,
            PAR_STATE_GREAT_MAX = 0x02,
            PAR_STATE_BLOCKED = 0x03,
            /// <summary>
            /// Equals the number of states listed before it.
            /// </summary>
            PAR_STATE_LEN = 0x04
        };

		// Enum list of deviceType
		public enum DeviceType : byte
		{
			// General group
			Unknown = 0x00,
			/// <summary>
			/// Codes match the first byte of a Response payload and the Type key in the device
			/// JSON; JSON entries with code 0 are dropped.
			/// </summary>
			Server = 0x01,
			Host = 0x02,				
			HostFlash = 0x03,

			// FM group
			FM_Synthesizer = 0x08,
			FM_EX_35S = 0x09,
			FM_Transmitter_100 = 0x0A,
			FM_Transmitter_250 = 0x0B,
			FM_PA500 = 0x0C,
			FM_PA1000 = 0x0D,
			FM_SC1000 = 0x0E,
			FM_SC2000 = 0x0F,
            FM_SC3000 = 0x10,
            FM_SC4000 = 0x11,
			FM_SC5000 = 0x12,
			FM_SysController = 0x13,
			FM_SO = 0x14,
			RDS = 0x15,
			FM_PA2000 = 0x16,
            FM_CS4000_PA2 = 0x17,

			// TV group, uset standart, DVB-T+ATSC
			TV_Mod_U = 0x40,
			TV_Mod_III = 0x41,
			TV_Mod_I_II = 0x42,
			TV_DVB_Mod_TC = 0x43,
			TV_DVB_Mod_PT = 0x44,
			TV_DVB_Filler_TC = 0x45,
			TV_Transmitter_100_U = 0x46,
			TV_Transmitter_100_III = 0x47,
			TV_Transmitter_100_I_II = 0x48,
			TV_PA100_U = 0x49,
			TV_PA100_III = 0x4A,
			TV_PA100_I_II = 0x4B,
			TV_PA200_U = 0x4C,
			TV_PA200_III = 0x4D,
			TV_PA200_I_II = 0x4E,
			TV_PA500_U = 0x4F,
			TV_PA500_III = 0x50,
			TV_PA500_I_II = 0x51,
			TV_PA1500_U = 0x52,
			TV_PA1500_III = 0x53,
			TV_PA1500I_II = 0x54,
			TV_SC1000_U = 0x55,
			TV_SC1000_III = 0x56,
			TV_SC1000_I_II = 0x57,
			TV_SC2000_U4 = 0x58,
			TV_SC2000_III4 = 0x59,
			TV_SC2000_I_II4 = 0x5A,
			TV_SC2000_U2 = 0x5B,
			TV_SC2000_III2 = 0x5C,
			TV_SC2000_I_II2 = 0x5D,
			TV_SC3000_U = 0x5E,
			TV_SC3000_III = 0x5F,
			TV_SC3000_I_II = 0x60,
			TV_SC5000_U = 0x61,
			TV_SC5000_III = 0x62,
			TV_SC5000_I_II = 0x63,
			DVBT_PT_MOD = 0x64,
			TV_CPU2000_III = 0x65,
			TV_CPU2000_I_II = 0x66,
			TV_CPU3000_U = 0x67,
			TV_CPU3000_III = 0x68,
			TV_CPU3000_I_II = 0x69,
			TV_CPU5000_U = 0x6A,
			TV_CPU5000_LDR = 0x6B,
			TV_CPU5000_I_II = 0x6C,
			TV_SO = 0x6D,
			/// <summary>
			/// The device's ClearLine handling takes this type's image from its first two alarm
			/// events only.
			/// </summary>
			DVB_SO = 0x6E,
			DVB_Mod1U_PT = 0x6F,
			TV_PA300_D = 0x70,
			TV_PA500V2 = 0x71,
			TV_PA5D = 0x72,
		};

		// Message ID list
		public enum Message_ID : byte
		{                       
			/// <summary>
			/// Each value is both the id byte at offset 3 of a frame and a bit index in
			/// Device.MsgCode.
			/// </summary>
			ClearLine = 0x00,
			Scan = 0x01,
			Data = 0x02,
			VarValues = 0x03,
			SetData = 0x04,
			Command = 0x05,
			Response = 0x06,
			/// <summary>
			/// A device that sends Error has its node reset.
			/// </summary>
			Error = 0x07,  // are answer
			SetLAN = 0x08,
			VarData = 0x09,
			/// <summary>
			/// Not a message: it sizes the MsgCode bit array, so any received id byte of 10 or more
			/// throws when recorded.
			/// </summary>
			MessageIDlength = 0x0A
		};
    }
}
