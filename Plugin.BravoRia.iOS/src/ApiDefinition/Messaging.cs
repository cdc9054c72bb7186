/*
 * Binds the Objective-C runtime's message-send functions through DllImport so binding code can
 * call native selectors with concrete C# types. objc_msgSend and objc_msgSendSuper are variadic,
 * and on arm64 a variadic call spills its arguments to the stack, which a non-variadic method does
 * not expect. Declaring one fixed prototype per signature makes the marshaller put each argument
 * in the register the native method reads. A name such as int_objc_msgSend_int_IntPtr encodes its
 * return type and then its argument types in order. By the runtime's contract, the Super forms
 * send to the superclass implementation and take an objc_super pointer as their receiver.
 */
using System;
using System.Runtime.InteropServices;
using Foundation;
using ObjCRuntime;
namespace ApiDefinition {
	internal class Messaging {
		/// <summary>
		/// This is the absolute path of the system Objective-C runtime library that all the imports
		/// below bind against.
		/// </summary>
		const string LIBOBJC_DYLIB = "/usr/lib/libobjc.dylib";

		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern nint IntPtr_objc_msgSend (nint receiever, nint selector);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern nint IntPtr_objc_msgSendSuper (nint receiever, nint selector);
		/// <summary>
		/// One pointer-sized argument after the selector, with a pointer-sized result.
		/// </summary>
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern nint IntPtr_objc_msgSend_IntPtr (nint receiever, nint selector, nint arg1);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern nint IntPtr_objc_msgSendSuper_IntPtr (nint receiever, nint selector, nint arg1);

		/// <summary>
		/// Float arguments travel in floating-point registers under the platform calling
		/// convention, so they cannot share a prototype with nint arguments.
		/// </summary>
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern nint IntPtr_objc_msgSend_float_float (nint receiver, nint selector, float arg1, float arg2);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern nint IntPtr_objc_msgSendSuper_float_float (nint receiver, nint selector, float arg1, float arg2);

		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern nint nint_objc_msgSend (nint receiver, nint selector);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern nint nint_objc_msgSendSuper (nint receiver, nint selector);

		/// <summary>
		/// Reads only 32 bits of the result; pair it only with native methods that return a 32-bit
		/// integer, since a wider value would be cut off.
		/// </summary>
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern int int_objc_msgSend (nint receiver, nint selector);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern int int_objc_msgSendSuper (nint receiver, nint selector);

		/// <summary>
		/// Returns nothing, so any value the native method leaves in the return register is
		/// discarded.
		/// </summary>
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern void void_objc_msgSend_IntPtr (nint receiver, nint selector, nint arg1);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern void void_objc_msgSendSuper_IntPtr (nint receiver, nint selector, nint arg1);


		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern int int_objc_msgSend_int_IntPtr (nint receiver, nint selector, int arg1, nint arg2);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern int int_objc_msgSendSuper_int_IntPtr (nint receiver, nint selector, int arg1, nint arg2);

		/// <summary>
		/// The single int argument occupies a full argument register, but only its low 32 bits are
		/// meaningful to the callee.
		/// </summary>
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern int int_objc_msgSend_int (nint receiver, nint selector, int arg1);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern int int_objc_msgSendSuper_int (nint receiver, nint selector, int arg1);

		/// <summary>
		/// Same parameters and return type as int_objc_msgSend_nint, so either one can serve this
		/// shape.
		/// </summary>
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern int int_objc_msgSend_IntPtr (nint receiver, nint selector, nint arg1);

		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern int int_objc_msgSendSuper_IntPtr (nint receiver, nint selector, nint arg1);

		/// <summary>
		/// Passes the font-attribute structure by value; if its managed layout and the native one
		/// differ in any field, the callee reads garbage.
		/// </summary>
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern int int_objc_msgSend_IntPtr___MPOS_FONT_ATTRIBUTES (nint receiver, nint selector, nint arg1, Plugin.BravoRia.iOS.__MPOS_FONT_ATTRIBUTES arg2);

		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern int int_objc_msgSendSuper_IntPtr___MPOS_FONT_ATTRIBUTES (nint receiver, nint selector, nint arg1, Plugin.BravoRia.iOS.__MPOS_FONT_ATTRIBUTES arg2);

		/// <summary>
		/// Six arguments after the receiver and selector, eight pointer-sized values in all,
		/// exactly fill registers x0 to x7 on arm64.
		/// </summary>
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern int int_objc_msgSend_IntPtr_nint_nint_nint_nint_nint (nint receiver, nint selector, nint arg1, nint arg2, nint arg3, nint arg4, nint arg5, nint arg6);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern int int_objc_msgSendSuper_IntPtr_nint_nint_nint_nint_nint (nint receiver, nint selector, nint arg1, nint arg2, nint arg3, nint arg4, nint arg5, nint arg6);

		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern int int_objc_msgSend_IntPtr_nint_nint_nint_nint (nint receiver, nint selector, nint arg1, nint arg2, nint arg3, nint arg4, nint arg5);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern int int_objc_msgSendSuper_IntPtr_nint_nint_nint_nint (nint receiver, nint selector, nint arg1, nint arg2, nint arg3, nint arg4, nint arg5);

		/// <summary>
		/// With eight arguments the call passes ten values: eight go in registers and two go on the
		/// stack, laid out as a fixed prototype expects.
		/// </summary>
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern int int_objc_msgSend_IntPtr_nint_nint_nint_nint_nint_nint_nint (nint receiver, nint selector, nint arg1, nint arg2, nint arg3, nint arg4, nint arg5, nint arg6, nint arg7, nint arg8);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern int int_objc_msgSendSuper_IntPtr_nint_nint_nint_nint_nint_nint_nint (nint receiver, nint selector, nint arg1, nint arg2, nint arg3, nint arg4, nint arg5, nint arg6, nint arg7, nint arg8);

		/// <summary>
		/// The name lists IntPtr and two nint, matching arg1 to arg3.
		/// </summary>
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern int int_objc_msgSend_IntPtr_nint_nint (nint receiver, nint selector, nint arg1, nint arg2, nint arg3);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern int int_objc_msgSendSuper_IntPtr_nint_nint (nint receiver, nint selector, nint arg1, nint arg2, nint arg3);

		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern int int_objc_msgSend_nint (nint receiver, nint selector, nint arg1);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern int int_objc_msgSendSuper_nint (nint receiver, nint selector, nint arg1);

		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern int int_objc_msgSend_nint_nint_nint_nint (nint receiver, nint selector, nint arg1, nint arg2, nint arg3, nint arg4);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern int int_objc_msgSendSuper_nint_nint_nint_nint (nint receiver, nint selector, nint arg1, nint arg2, nint arg3, nint arg4);

		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern int int_objc_msgSend_nint_nint (nint receiver, nint selector, nint arg1, nint arg2);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern int int_objc_msgSendSuper_nint_nint (nint receiver, nint selector, nint arg1, nint arg2);

		/// <summary>
		/// Caches the assembly that contains Messaging; the initializer runs once, when the type is
		/// first used.
		/// </summary>
		internal static System.Reflection.Assembly this_assembly = typeof (Messaging).Assembly;
	}
}
