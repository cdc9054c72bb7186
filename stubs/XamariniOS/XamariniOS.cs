// Plain stand-in for the Xamarin.iOS types the binding definitions of Plugin.BravoRia.iOS use
// (Foundation, ObjCRuntime, UIKit): Xamarin.iOS and the native library can't be had on Linux, so
// the definitions only compile against these; nothing here calls into Objective-C.
using System;

namespace ObjCRuntime
{
    public enum ArgumentSemantic
    {
        Strong = 2,
    }
}

namespace Foundation
{
    /// <summary>
    /// Names the native class a binding interface describes by its base type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class BaseTypeAttribute : Attribute
    {
        public BaseTypeAttribute(Type baseType)
        {
            BaseType = baseType;
        }

        public Type BaseType { get; }
    }

    /// <summary>
    /// Binds a member to the native selector it names.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string selector)
        {
            Selector = selector;
        }

        public ExportAttribute(string selector, ObjCRuntime.ArgumentSemantic semantic)
        {
            Selector = selector;
            ArgumentSemantic = semantic;
        }

        public string Selector { get; }

        public ObjCRuntime.ArgumentSemantic ArgumentSemantic { get; }
    }

    /// <summary>
    /// Binds a member to a native class method (+) instead of an instance method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class StaticAttribute : Attribute
    {
    }

    public class NSObject
    {
    }

    public class NSArray : NSObject
    {
    }

    public class NSData : NSObject
    {
    }
}

namespace UIKit
{
    public class UIImage : Foundation.NSObject
    {
    }
}
