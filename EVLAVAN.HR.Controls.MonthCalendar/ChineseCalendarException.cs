/*
 * Exception type that carries only a message, passed unchanged to the base Exception.
 */
using System;

namespace EVLAVAN.HR.Controls.MonthCalendar
{ 
    /// <summary>
	/// 农历异常类
	/// </summary>
	public class ChineseCalendarException : Exception
	{
        /// <summary>
        /// NoInlining stops the JIT from inlining this constructor into its callers.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public ChineseCalendarException( string msg ):base( msg )
		{}
	}
}
