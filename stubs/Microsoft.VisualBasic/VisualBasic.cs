// Stand-in for the members of the framework's Microsoft.VisualBasic that src/Program.cs calls,
// so that the program runs on Mono, whose Debian packages hold no Microsoft.VisualBasic runtime.
using System;

namespace Microsoft.VisualBasic
{
	public static class Information
	{
		public static bool IsNothing(object Expression)
		{
			return Expression == null;
		}
	}
}

namespace Microsoft.VisualBasic.CompilerServices
{
	public static class ProjectData
	{
		[ThreadStatic]
		private static Exception ProjectError;

		public static void SetProjectError(Exception ex)
		{
			ProjectError = ex;
		}

		public static void ClearProjectError()
		{
			ProjectError = null;
		}
	}

	public static class Operators
	{
		// Visual Basic's rule: a null string counts as "", TextCompare ignores case, otherwise ordinal
		public static int CompareString(string Left, string Right, bool TextCompare)
		{
			int result = string.Compare(Left ?? "", Right ?? "", TextCompare ? StringComparison.CurrentCultureIgnoreCase : StringComparison.Ordinal);
			return Math.Sign(result);
		}
	}
}
