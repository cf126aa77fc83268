namespace Libafp2fuse
{
	using Collections = System.Collections;
	using IO = System.IO;
	using Threading = System.Threading;

	/// <summary>
	/// Simple holder for DS reponse packets and associated BER.
	/// </summary>
	public class TransmitRes
	{
		/// <summary>
		/// DS response packet.
		/// </summary>
		public DSIPack pack;
		/// <summary>
		/// BER composed from pack.Payload.
		/// </summary>
		public BER br;

		/// <summary>
		/// Hold pack and create BER of pack.Payload.
		/// </summary>
		public TransmitRes(DSIPack pack)
		{
			this.pack = pack;
			// The stream is read-only and wraps Payload directly, so BER reads from the start of
			// the payload.
			this.br = new BER(new IO::MemoryStream(pack.Payload, false));
		}
	}
}
