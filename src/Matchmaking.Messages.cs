public partial class Matchmaking {
	internal class Messages {

		/// <summary>
		/// Carries an error code to the process thread for the error handlers.
		/// </summary>
		internal class Error : ProcMessage {
			public Error( Matching.ErrorCode err ) {
				error = err;
			}

			public Matching.ErrorCode error { get; private set; }
		}
	}
}
