using System;
namespace Cyrotor.IO.Riff
{
	/// <summary>
	/// Represents the Exception class of a RiffStreamReader instance.
	/// </summary>
	public class RiffStreamReaderException : System.Exception
	{
		/// <summary>
		/// Initializes a new instance of the RiffStreamReaderException class.
		/// </summary>
		public RiffStreamReaderException()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the RiffStreamReaderException class with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public RiffStreamReaderException(string message)
			: base(message)
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the RiffStreamReaderException class with a specified error message and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		/// <param name="inner">The exception that is the cause of the current exception. If the inner parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
		public RiffStreamReaderException(string message, System.Exception inner)
			: base(message, inner)
		{
		}
	}
}
