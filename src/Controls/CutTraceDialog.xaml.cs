using WPFControls;

namespace SymeRex.Controls
{
	/// <summary>
	/// Logique d'interactions pour CutTraceDialog.xaml
	/// </summary>
	public partial class CutTraceDialog : MPDialog
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public CutTraceDialog()
		{
			InitializeComponent();

			// Starts with the whole trace selected: from 0 to 100 percent, the sliders' full
			// range.
			From.Value = 0;
			To.Value = 100;
		}

		/// <summary>
		/// From value in pourcent.
		/// </summary>
		public float FromValue
		{
			get { return (float)From.Value; }
		}
	
		/// <summary>
		/// To param in pourcent.
		/// </summary>
		public float ToValue
		{
			get
			{
				return (float)To.Value;
			}
		}
	}
}
