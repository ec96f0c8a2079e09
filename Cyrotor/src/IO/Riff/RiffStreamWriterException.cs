using System;

namespace Cyrotor.IO.Riff
{
	/// <summary>
	/// Represents the Exception class of a RiffStreamWriter instance.
	/// </summary>
	public class RiffStreamWriterException : System.Exception
	{
		/// <summary>
		/// Initializes a new instance of the RiffStreamWriterException class.
		/// </summary>
		public RiffStreamWriterException()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the RiffStreamWriterException class with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public RiffStreamWriterException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the RiffStreamWriterException class with a specified error message and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		/// <param name="inner">The exception that is the cause of the current exception. If the inner parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
		public RiffStreamWriterException(string message, System.Exception inner)
			: base(message, inner)
		{
		}
	}
}
