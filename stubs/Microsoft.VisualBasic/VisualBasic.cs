// Stand-in for the members of the framework's Microsoft.VisualBasic that src/Program.cs calls,
// so that the program runs on Mono, whose Debian packages hold no Microsoft.VisualBasic runtime.
using System;

namespace Microsoft.VisualBasic.CompilerServices
{
	public static class ProjectData
	{
		[ThreadStatic]
		private static Exception ProjectError;

		/// <summary>
		/// Only stores the exception in a field nothing here reads; the framework's version also
		/// records it for Visual Basic's Err object.
		/// </summary>
		public static void SetProjectError(Exception ex)
		{
			ProjectError = ex;
		}

		public static void ClearProjectError()
		{
			ProjectError = null;
		}
	}
}
