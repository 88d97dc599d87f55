/*
 * Declares a base exception for server-side errors and three parameterless subclasses, so callers
 * can catch the base type or tell the cases apart.
 */
using System;

namespace Britetec.SystemData
{
	public class VServerException : System.ApplicationException
	{
		public VServerException()
		{

		}


	}

	public class UnknownPathException : VServerException
	{
		public UnknownPathException()
		{

		}
	}

	public class NoPrivilegeException : VServerException
	{
		public NoPrivilegeException()
		{

		}
	}

	public class NotAuthLevelException : VServerException
	{
		public NotAuthLevelException()
		{

		}
	}

}
