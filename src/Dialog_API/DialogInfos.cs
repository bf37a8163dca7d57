namespace Dialog_API
{
	/// <summary>
	/// The area every description must carry. ShowDialog refuses a description whose General is
	/// null.
	/// </summary>
	public class DialogDescriptionGeneral
	{
		#region CONSTRUCTOR
		public DialogDescriptionGeneral() { }
		#endregion

		#region FIELDS/PROPERTIES
		///<name>dialog_type</name>
		public int dialog_type = -1;
		///<name>caption</name>
		public string caption;
		///<name>content</name>
		public string content;
		///<name>modal</name>
		public bool modal = true;
		#endregion
	}


	public class DialogTimingStay
	{
		#region CONSTRUCTOR
		public DialogTimingStay() { }
		#endregion

		#region FIELDS/PROPERTIES
		///<name>type</name>
		public int type = -1;
		///<name>duration</name>
		///<desc>in milliseconds, works only with "type==for_duration"</desc>
		public int duration = 0;
		#endregion
	}


	public class DialogAction
	{
		#region CONSTRUCTOR
		public DialogAction() { }
		#endregion

		#region FIELDS/PROPERTIES
		///<name>Next_ActionID</name>
		public ActionIDObject Next_ActionID = null;
		#endregion
	}


	public class DialogTiming
	{
		#region CONSTRUCTOR
		public DialogTiming() { }
		#endregion

		#region FIELDS/PROPERTIES
		///<name>show_after</name>
		///<desc>how and if "NotifyAfterActivity()" should be used : 0 - none, 1 - use</desc>
		public int show_after = 0;
		public DialogTimingStay stay = null;
		#endregion
	}


	public class DialogDescriptionBubble
	{
		#region CONSTRUCTOR
		public DialogDescriptionBubble() { }
		#endregion

		#region FIELDS/PROPERTIES
		///<name>timing</name>
		public DialogTiming	timing = null;
		///<name>action</name>
		public DialogAction	Action = null;
		#endregion
	}


	public class DialogDescriptionLicense
	{
		#region CONSTRUCTOR
		public DialogDescriptionLicense() { }
		#endregion

		#region FIELDS/PROPERTIES
		///<name>pos</name>
		public DialogPos	pos;
		#endregion
	}


	/// <summary>
	/// type is cast to eDialogPos_Type. dist_x and dist_y are offsets from the origin that type
	/// picks. For the bottom-right type they are measured inward from the work area's right and
	/// bottom edges.
	/// </summary>
	public class DialogPos {
		#region CONSTRUCTOR
		public DialogPos() { }
		#endregion

		#region FIELDS/PROPERTIES
		///<name>type</name>
		public int type = 0;
		///<name>dist_x</name>
		///<desc>Distance from origin</desc>
		public int dist_x = 0;
		///<name>dist_y</name>
		///<desc>Distance from origin</desc>
		public int dist_y = 0;
		#endregion
	}


	public class DialogDescriptionBuyNow {
		#region CONSTRUCTOR
		public DialogDescriptionBuyNow() { }
		#endregion

		#region FIELDS/PROPERTIES
		///<name>pos</name>
		public DialogPos pos = null;
		#endregion
	}


	/// <summary>
	/// type is cast to eDialogSize_Type. The dimensions are used only for the fixed and resizeable
	/// types. The cover and full-screen types size the window by other means.
	/// </summary>
	public class DialogSize {
		#region CONSTRUCTOR
		public DialogSize() { }
		#endregion

		#region FIELDS/PROPERTIES
		///<name>type</name>
		public int type = -1;
		///<name>dimension_x</name>
		public int dimension_x = 0;
		///<name>dimension_y</name>
		public int dimension_y = 0;
		#endregion
	}


	public class DialogDescriptionCustom
	{
		#region CONSTRUCTOR
		public DialogDescriptionCustom() { }
		#endregion

		#region FIELDS/PROPERTIES
		///<name>style</name>
		public int style = -1;
		///<name>closebtnlbl</name>
		public string closebtnlbl;
		///<name>pos</name>
		public DialogPos pos = null;
		///<name>size</name>
		public DialogSize size = null;
		///<name>timing</name>
		public DialogTiming timing = null;
		///<name>Actions</name>
		public System.Collections.Generic.List<DialogAction>	Actions = null;
		#endregion
	}



	public class DialogDescriptionInAppPage
	{
		#region CONSTRUCTOR
		public DialogDescriptionInAppPage() { }
		#endregion

		#region FIELDS/PROPERTIES
		///<name>type</name>
		public int type = -1;
		///<name>height</name>
		public int height = 15;
		///<name>Actions</name>
		public System.Collections.Generic.List<DialogAction>	Actions = null;
		#endregion
	}



	/// <summary>
	/// Contains all information for showing a dialog. This class has to be FILLED (and in C# implementations YOU probably have to take care of setting the correct values too). All dialog types contain a GeneralArea struct (mandatory) and a speficic one (optional) for its type. So if you want to show a CustomDialog which ResizeMode is fixed and are not want use the position, size and timing settings from Tormera you have to set it up like this: {dialog_type=custom_dialog, Custom area {Pos.type=use_dlg_api_pos_data, Size.type=fixed_size}}. That's all!
	/// </summary>
	public class CDialogDescription
	{
		#region CONSTRUCTOR
		#endregion

		#region FIELDS/PROPERTIES
		///<name>General</name>
		public DialogDescriptionGeneral	General = null;
		///<name>Bubble</name>
		public DialogDescriptionBubble	Bubble = null;
		///<name>License</name>
		public DialogDescriptionLicense	License = null;
		///<name>Buynow</name>
		public DialogDescriptionBuyNow	Buynow = null;
		///<name>Custom</name>
		public DialogDescriptionCustom	Custom = null;
		///<name>InAppPage</name>
		public DialogDescriptionInAppPage InAppPage = null;
		#endregion
	}
}
