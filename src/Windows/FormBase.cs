using System.Windows.Forms;

namespace Midaro.ServiceConnector.Windows {
	/// <summary>
	/// Base of the application's windows; holds the relay proxy the window works with.
	/// </summary>
	public class FormBase : Form {

		/// <summary>
		/// Gets the relay proxy handed in through Initialize.
		/// </summary>
		protected IRelayProxy RelayProxy {
			get;
			private set;
		}

		/// <summary>
		/// Hands the relay proxy to the window; call it before the window is shown.
		/// </summary>
		/// <param name="relayProxy">The relay proxy.</param>
		public void Initialize(IRelayProxy relayProxy) {
			this.RelayProxy = relayProxy;
		}
	}
}
