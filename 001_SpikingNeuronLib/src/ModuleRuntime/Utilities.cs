//
// Utilities.cs defines support classes for module loading and unloading.
//

using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading;


namespace SpikingNeuronLib.ModuleRuntime
{
	[Serializable]
	class Exception : System.Exception
	{
		protected Exception(
		SerializationInfo info,
		StreamingContext context)
			: base(info, context)
		{
		}

		public Exception(string message, System.Exception innerException)
			: base(message, innerException)
		{
		}

		public Exception(string message)
			: base(message)
		{
		}
	}


	[Serializable]
	class OpenMPWithMultipleAppdomainsException : System.Exception
	{
		protected OpenMPWithMultipleAppdomainsException(
		SerializationInfo info,
		StreamingContext context)
			: base(info, context)
		{
		}


		public OpenMPWithMultipleAppdomainsException()
		{
		}
	}


	// this exception is thrown if the module fails to load.
	// the inner exception contains the original exception.
	[Serializable]
	class ModuleLoadException : System.Exception
	{
		/// <summary>
		/// Used as message text for a failure raised while handling an earlier load failure.
		/// </summary>
		public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

		protected ModuleLoadException(
			SerializationInfo info,
			StreamingContext context)
			: base(info, context)
		{
		}

		public ModuleLoadException(string message, System.Exception innerException)
			: base(message, innerException)
		{
		}

		public ModuleLoadException(string message)
			: base(message)
		{
		}
	}

	// this class stores the primary and nested exception objects.
	// .ToString is overridden so the exception text contains both.
	[Serializable]
	class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		const string formatString =
			"\n" +
			"{0}: {1}\n" +
			"--- Start of primary exception ---\n" +
			"{2}\n" +
			"--- End of primary exception ---\n" +
			"\n" +
			"--- Start of nested exception ---\n" +
			"{3}\n" +
			"--- End of nested exception ---\n";

		private System.Exception _NestedException;

		protected ModuleLoadExceptionHandlerException(
				SerializationInfo info,
				StreamingContext context)
			: base(info, context)
		{
			// Restores the nested exception that GetObjectData stores under the same key.
			NestedException = (System.Exception)info.GetValue("NestedException", typeof(System.Exception));
		}

		public ModuleLoadExceptionHandlerException(string message, System.Exception innerException, System.Exception nestedException)
			: base(message, innerException)
		{
			NestedException = nestedException;
		}

		public System.Exception NestedException
		{
			get { return _NestedException; }
			set { _NestedException = value; }
		}

		public override string ToString()
		{
			// Missing parts become empty strings so the format always receives four arguments.
			string innerExceptionString = InnerException != null ? InnerException.ToString() : string.Empty;
			string nestedExceptionString = NestedException != null ? NestedException.ToString() : string.Empty;
			return string.Format(formatString, GetType(), Message != null ? Message : string.Empty, innerExceptionString != null ? innerExceptionString : string.Empty, nestedExceptionString != null ? nestedExceptionString : string.Empty);
		}


		[System.Security.SecurityCritical]
		public override void GetObjectData(
			SerializationInfo info,
			StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("NestedException", NestedException, typeof(System.Exception));
		}
	}


	// A thread-safe Stack of handlers.
	// a singleton instance that registers for the AppDomain unload and process exit events
	// and calls each registered handler when they occur.
	class ModuleUninitializer : Stack
	{
		static object _lock = new object();

		[System.Security.SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			bool lockTaken = false;
			//prepare for Monitor.Enter()
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				// The PrepareConstrainedRegions() method reduces the risk of an asynchronous exception before the try block.
				RuntimeHelpers.PrepareConstrainedRegions();
				// lockTaken is set only once the lock is really held, so finally releases it only
				// in that case.
				Monitor.Enter(_lock, ref lockTaken);
				// The handler is prepared in advance so that running it during unload does not
				// need to compile it then.
				RuntimeHelpers.PrepareDelegate(handler);
				Push(handler);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(_lock);
				}
			}
		}

		[System.Security.SecurityCritical]
		static ModuleUninitializer()
		{
			_ModuleUninitializer = new ModuleUninitializer();
		}


		// this is the singleton constructor.
		[System.Security.SecuritySafeCritical]
		private ModuleUninitializer()
		{
			EventHandler handler = new EventHandler(SingletonDomainUnload);
			// The same handler runs on domain unload and on process exit, whichever happens.
			AppDomain.CurrentDomain.DomainUnload += handler;
			AppDomain.CurrentDomain.ProcessExit += handler;
		}

		// iterates entire stack and calls handlers.
		[System.Security.SecurityCritical]
		[System.Runtime.ConstrainedExecution.PrePrepareMethod()]
		private void SingletonDomainUnload(object source, EventArgs arguments)
		{
			bool lockTaken = false;
			//prepare for Monitor.Enter()
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				// The PrepareConstrainedRegions() method reduces the risk of an asynchronous exception before the try block.
				RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(_lock, ref lockTaken);
				// Execute constrained code with reduced chance of asynchronous exceptions
				IEnumerator handlers = GetEnumerator();
				try
				{
					// Stack enumeration runs from the newest handler to the oldest, so handlers
					// run in the reverse order of registration.
					while (handlers.MoveNext())
					{
						((EventHandler)handlers.Current).Invoke(source, arguments);
					}
				}
				finally
				{
					IDisposable disposable = handlers as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(_lock);
				}
			}
		}

		internal static ModuleUninitializer _ModuleUninitializer;
	}
}
