/*
 * Holds the module's user-facing messages as public static fields, such as the error that
 * CMplog2Header throws for an unknown header version. They are not readonly, so code can reassign
 * them at runtime.
 */
#region Using directives

using System;

#endregion

namespace SymeRex.Business
{
	/// <summary>
	/// contient les chaines de caractères du module
	/// </summary>
	public static class CResources
	{
		#region Public methods
        public static string InvalidHeaderVersion = "Unknown file version";
        public static string LowLevelFullTraceCondition = "(available only when the complete file is loaded)";
        public static string LowLevelSuperimposedCondition = "(not available with superimposed files)";
        public static string OpenFileErrorMessage = "Unable to open log file";
        public static String PluginName = "Viewer";
        public static String SaveFileErrorMessage = "Unable to save log file";

		#endregion
	}
}
