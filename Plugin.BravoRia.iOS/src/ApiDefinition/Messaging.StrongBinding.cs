/*
 * Declares typed entry points into the Objective-C runtime's objc_msgSend and objc_msgSendSuper so
 * managed binding code can call native methods directly. Both functions are variadic in C, and
 * Apple's arm64 ABI puts variadic arguments on the stack, so each call must go through a fixed
 * prototype that matches the real argument and return types. For that reason every distinct
 * signature gets its own DllImport with the same EntryPoint. Each name reads return type, send
 * function, then argument types in order. Per the runtime's contract, the Super variants take a
 * pointer to an objc_super structure as their first argument instead of the object.
 */
using System;
using System.Runtime.InteropServices;
using Foundation;
using ObjCRuntime;
namespace ApiDefinition {
	internal class Messaging {
		/// <summary>
		/// Every import resolves against the system Objective-C runtime library at this absolute
		/// path, which ships with iOS.
		/// </summary>
		const string LIBOBJC_DYLIB = "/usr/lib/libobjc.dylib";

		/// <summary>
		/// Zero-argument send with a pointer-sized result; in each declaration the receiver is the
		/// object handle and the selector the message's SEL handle.
		/// </summary>
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern nint IntPtr_objc_msgSend (nint receiever, nint selector);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern nint IntPtr_objc_msgSendSuper (nint receiever, nint selector);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern nint IntPtr_objc_msgSend_IntPtr (nint receiever, nint selector, nint arg1);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern nint IntPtr_objc_msgSendSuper_IntPtr (nint receiever, nint selector, nint arg1);

		/// <summary>
		/// Floats need their own prototype because the calling convention passes them in
		/// floating-point registers, so sending them through an nint signature would place them
		/// where the callee never looks.
		/// </summary>
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern nint IntPtr_objc_msgSend_float_float (nint receiver, nint selector, float arg1, float arg2);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern nint IntPtr_objc_msgSendSuper_float_float (nint receiver, nint selector, float arg1, float arg2);

		/// <summary>
		/// The parameters and return type are identical to IntPtr_objc_msgSend, so the two behave
		/// the same.
		/// </summary>
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern nint nint_objc_msgSend (nint receiver, nint selector);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern nint nint_objc_msgSendSuper (nint receiver, nint selector);

		/// <summary>
		/// The int result takes only the low 32 bits of the return register, so use it only where
		/// the native method returns a 32-bit value; a 64-bit NSInteger result would be truncated.
		/// </summary>
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern int int_objc_msgSend (nint receiver, nint selector);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern int int_objc_msgSendSuper (nint receiver, nint selector);

		/// <summary>
		/// The void result ignores the return register; the shape fits a message that takes one
		/// object pointer and returns nothing.
		/// </summary>
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern void void_objc_msgSend_IntPtr (nint receiver, nint selector, nint arg1);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern void void_objc_msgSendSuper_IntPtr (nint receiver, nint selector, nint arg1);


		/// <summary>
		/// Argument order must match the native method exactly, because each position maps to a
		/// fixed register whatever its type.
		/// </summary>
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern int int_objc_msgSend_int_IntPtr (nint receiver, nint selector, int arg1, nint arg2);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern int int_objc_msgSendSuper_int_IntPtr (nint receiver, nint selector, int arg1, nint arg2);

		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern int int_objc_msgSend_int (nint receiver, nint selector, int arg1);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern int int_objc_msgSendSuper_int (nint receiver, nint selector, int arg1);

		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern int int_objc_msgSend_IntPtr (nint receiver, nint selector, nint arg1);

		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern int int_objc_msgSendSuper_IntPtr (nint receiver, nint selector, nint arg1);

		/// <summary>
		/// The font-attribute struct is passed by value after a pointer, so its managed layout must
		/// match the native struct field for field, or the callee reads misplaced values.
		/// </summary>
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern int int_objc_msgSend_IntPtr___MPOS_FONT_ATTRIBUTES (nint receiver, nint selector, nint arg1, Plugin.BravoRia.iOS.__MPOS_FONT_ATTRIBUTES arg2);

		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern int int_objc_msgSendSuper_IntPtr___MPOS_FONT_ATTRIBUTES (nint receiver, nint selector, nint arg1, Plugin.BravoRia.iOS.__MPOS_FONT_ATTRIBUTES arg2);

		/// <summary>
		/// Receiver, selector and six arguments make eight pointer-sized values, which exactly fill
		/// the arm64 integer argument registers x0 to x7.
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
		/// Ten values in all: on arm64 the first eight go in x0 to x7 and the last two on the
		/// stack.
		/// </summary>
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSend")]
		public static extern int int_objc_msgSend_IntPtr_nint_nint_nint_nint_nint_nint_nint (nint receiver, nint selector, nint arg1, nint arg2, nint arg3, nint arg4, nint arg5, nint arg6, nint arg7, nint arg8);
		[DllImport (LIBOBJC_DYLIB, EntryPoint="objc_msgSendSuper")]
		public static extern int int_objc_msgSendSuper_IntPtr_nint_nint_nint_nint_nint_nint_nint (nint receiver, nint selector, nint arg1, nint arg2, nint arg3, nint arg4, nint arg5, nint arg6, nint arg7, nint arg8);

		/// <summary>
		/// Despite the short name, this takes three arguments: a pointer followed by two
		/// pointer-sized values.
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
		/// Holds the assembly that contains Messaging, evaluated once when the type is initialized.
		/// </summary>
		internal static System.Reflection.Assembly this_assembly = typeof (Messaging).Assembly;
	}
}
