using Belrilor.Vci4.Bal;
using System;

namespace Belrilor.Vci4
{
	/// <summary>
	/// This class represents the singleton of the v.c.i. interface.</summary>
	/// <remarks>The following code lines show how to use the members of this interface.
	///  <code>
	///   Belrilor.Vci4.VciServer server = Belrilor.Vci4.VciServer.Instance();
	///   Belrilor.Vci4.VciDeviceInfo deviceInfo = server.DeviceManager[0];
	///   IVciDevice device = server.OpenDevice( deviceInfo.UniqueHardwareId ); 
	///   device.Dispose();
	///  </code>
	/// </remarks>
	public sealed partial class VciServerImpl : IVciServer
	{
		#region Private Declarations

		/// <summary>
		/// Specifies the singleton of the VciServer class.
		/// </summary>
		static VciServerImpl ms_instance = null;

		/// <summary>
		/// Specifies the message factory associated with the v.c.i. server.
		/// </summary>
		private IMessageFactory m_msgFactory;

		#endregion

		#region Public Members

		/// <summary>
		/// The static Instance method is used to get a reference to the singleton of the VciServer class. Warning: This 
		/// method is not thread-safe which means that you must guarantee that this method is called by only one thread at 
		/// a time!</summary>
		/// <returns>The VciServerImpl singleton object.</returns>
		public static VciServerImpl Instance()
		{
			// Lazy creation with no locking. Two threads entering at once can each build a server,
			// so callers must serialize the first call.
			if (null == ms_instance)
			{
				ms_instance = new VciServerImpl();
			}
			return ms_instance;
		}

		/// <summary>
		/// Gets the <see cref="IVciDeviceManager"/> object with information about all the hardware 
		/// devices installed on the current system.</summary>
		/// <value>A collection with meta information that identify all available resources of the 
		/// v.c.i. interface.</value>
		public IVciDeviceManager DeviceManager
		{
			get 
			{
				// A new manager is created on every read. The caller owns it and must dispose it.
				IVciDeviceManager devMan = new VciDeviceManager();
				return devMan;
			}
		}

		/// <summary>
		/// Property to the message factory associated with the v.c.i interface.</summary>
		public IMessageFactory MsgFactory
		{
			get 
			{
				IMessageFactory msgFac = m_msgFactory;
				return msgFac;
			}
		}

		#endregion

		#region Protected Members

		/// <summary>
		/// Constructor of the VciServer object
		/// </summary>
		protected VciServerImpl()
		{
			// The message factory is assigned before Initialize, so MsgFactory is already set when
			// Initialize runs.
			m_msgFactory = new MsgFactory();
			Initialize();
		}

		#endregion
	}

	/// <summary>
	/// Interface providing factory methods for the message implementation of the ARTIST interface
	/// and thus allows to access the message facility without the need for details about the
	/// underlaying implementation."</summary>
	internal class MsgFactory : IMessageFactory
	{
		/// <summary>
		/// Method for generation of messages by requested type at runtime</summary>
		public virtual object CreateMsg(Type typ)
		{
			object Message;

			// Matching uses exact Type equality. Passing a class or a derived interface instead of
			// one of these three interfaces throws.
			if (typ == typeof(Bal.Can.ICanMessage))
			{
				Message = new Bal.Can.CanMessage();
			}
			else if (typ == typeof(Bal.Can.ICanMessage2))
			{
				Message = new Bal.Can.CanMessage2();
			}
			else if (typ == typeof(Bal.Lin.ILinMessage))
			{
				Message = new Bal.Lin.LinMessage();
			}
			else
			{
				// Unsupported types throw rather than return null, so callers never get a null
				// message.
				throw new ArgumentException("Requested type not supported", "typ");
			}

			return Message;
		}
	};
}
