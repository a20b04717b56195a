// Hand-written in the layout of the Resource.designer.cs that Xamarin.Android generates: one
// constant per resource under src/Resources, in aapt's 0x7fTTNNNN numbering (TT the kind).
namespace DORREZO
{
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int file = 2130837504;
			public const int folder = 2130837505;
			public const int gicon = 2130837506;
		}

		public partial class Layout
		{
			public const int About = 2130903040;
			public const int dialog_view = 2130903041;
			public const int DORREZO = 2130903042;
			public const int FileListView = 2130903043;
			public const int FileView = 2130903044;
			public const int ImageViewer = 2130903045;
			public const int PolishTypeSettings = 2130903046;
			public const int ReportSettings = 2130903047;
			public const int Splash = 2130903048;
			public const int UPMSettings = 2130903049;
		}

		public partial class Xml
		{
			public const int device_filter = 2130968576;
		}

		public partial class Id
		{
			public const int aboutName = 2131034112;
			public const int aboutVersion = 2131034113;
			public const int button2 = 2131034114;
			public const int button3 = 2131034115;
			public const int button4 = 2131034116;
			public const int buttondbm = 2131034117;
			public const int buttonImages = 2131034118;
			public const int buttonReport = 2131034119;
			public const int buttonWavelength = 2131034120;
			public const int cancelreportsettings = 2131034121;
			public const int cancelsettings = 2131034122;
			public const int contactname = 2131034123;
			public const int custcompname = 2131034124;
			public const int darkoptions = 2131034125;
			public const int dialogEntry = 2131034126;
			public const int dialogText = 2131034127;
			public const int file_list_fragment = 2131034128;
			public const int fileimage = 2131034129;
			public const int filetext = 2131034130;
			public const int imagebrowser = 2131034131;
			public const int imageView = 2131034132;
			public const int imageView1 = 2131034133;
			public const int imagewithstamp = 2131034134;
			public const int imagewithstamp2 = 2131034135;
			public const int linearLayout2 = 2131034136;
			public const int linearLayout3 = 2131034137;
			public const int menu_about = 2131034138;
			public const int menu_preferences = 2131034139;
			public const int menu_report = 2131034140;
			public const int menu_updm = 2131034141;
			public const int PrefixChangeButton = 2131034142;
			public const int PrefixHeadingText = 2131034143;
			public const int PrefixText = 2131034144;
			public const int radioAPCPolish = 2131034145;
			public const int radioMultiMode = 2131034146;
			public const int radioPCMultiMode = 2131034147;
			public const int radioPCPolish = 2131034148;
			public const int radioSingleMode = 2131034149;
			public const int radioUPCPolish = 2131034150;
			public const int SelectedImage = 2131034151;
			public const int SelectedImageText = 2131034152;
			public const int set1310 = 2131034153;
			public const int set1490 = 2131034154;
			public const int set1550 = 2131034155;
			public const int set850 = 2131034156;
			public const int setreportsettings = 2131034157;
			public const int SettingsScrollView = 2131034158;
			public const int tableResults = 2131034159;
			public const int testcompname = 2131034160;
			public const int tester = 2131034161;
			public const int testlocation = 2131034162;
			public const int textResults1 = 2131034163;
			public const int textViewR14 = 2131034164;
			public const int textViewR15 = 2131034165;
			public const int textViewR25 = 2131034166;
			public const int textViewR26 = 2131034167;
			public const int textViewR28 = 2131034168;
			public const int textViewR29 = 2131034169;
			public const int textViewR34 = 2131034170;
			public const int textViewR35 = 2131034171;
			public const int textViewUPM = 2131034172;
		}

		public partial class Menu
		{
			public const int my_menu = 2131099648;
		}

		public partial class String
		{
			public const int ApplicationName = 2131165184;
		}
	}
}
