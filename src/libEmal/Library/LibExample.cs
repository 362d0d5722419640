/*
 * Defines the Example library class for emal scripts. Its static symbols are added to the class
 * frame. Constructing it wraps a private Instance in a Reference. Property, method and subscript
 * requests are then routed by name, alias or numeric id to that Instance. The instance-level
 * members cast the handle's LibraryInstance to Instance, so the handle must come from
 * InvokeConstructor(List<Expression>). Unknown names or ids raise a fatal ExecutionProblem.
 */
using System.Collections.Generic;
using libEmal.Ast;
using libEmal.Execution;
using libEmal.Messaging;
using libEmal.Reporting;

namespace libEmal.Library
{
    public class LibExample : BaseKlass
    {
        public const string KlassName                  = "Example";
        const string KlassAlias                        = "Esempio";
        public const string staticPropertyName         = "staticProperty";
        const string staticPropertyAlias               = "proprietaStatica";
        const int instance                             = -1;
        public const string staticMethodName           = "staticMethod";
        const string staticMethodAlias                 = "metodoStatico";
        /// <summary>
        /// Id -2 is carried by the static method reference and matched in InvokeStaticMethod.
        /// </summary>
        const int staticMethod                         = -2;
        public const string instancePropertyName       = "instanceProperty";
        const string instancePropertyAlias             = "proprietaIstanza";
        public const string instanceMethodName         = "instanceMethod";
        const string instanceMethodAlias               = "metodoIstanza";

        /// <summary>
        /// Per-object state of an Example value: a list filled by InstanceMethod and accessed
        /// through subscripts, plus one readable and writable instance property.
        /// </summary>
        class Instance {
            public readonly Registry registry;
            public readonly TypeInfo keyDataType;

            /// <summary>
            /// Ignores the registry and arguments and returns the same text on every call.
            /// </summary>
            public static Value StaticMethod(Registry registry, List<Expression> arguments){
                return new TextValue("StaticMethodReturnValue");
            }

            public List<Value> list = new List<Value>();

            public Value InstanceProperty = null;

            /// <summary>
            /// Constructor arguments are ignored. The integer type is fetched once here so
            /// InstanceMethod can convert each added value to it.
            /// </summary>
            public Instance(Registry registry, List<Expression> arguments) {
                this.registry = registry;
                this.keyDataType = this.registry.Fetch(Registry.integerType);
                this.InstanceProperty = new TextValue("Hello World");
            }
                
            public Value ReadSubscript(Value handle, Value idx){
                return this.list[idx.ToInt32()];
            }
            
            /// <summary>
            /// Like ReadSubscript, idx goes through ToInt32, and an index outside the list throws
            /// ArgumentOutOfRangeException, so writes replace existing elements and never grow the
            /// list.
            /// </summary>
            public void UpdateSubscript(Value handle, Value idx, Value value){
                this.list[idx.ToInt32()] = value;
            }
            
            /// <summary>
            /// Reads only the first argument, so an empty argument list throws. The converted value
            /// is appended, so the first call fills index 0 for ReadSubscript.
            /// </summary>
            public Value InstanceMethod(Value handle, List<Expression> arguments){
                Value argument = arguments[0].Read();
                // cast argument to the data type of this container. In this example the DataType is an integer. 
                this.list.Add(Evaluator.Assign(registry, this.keyDataType.TypeId, argument));
                return new TextValue("InstanceMethodReturnValue");
            }

            /// <summary>
            /// Being static, one TextValue is shared by the whole class rather than held per
            /// Instance; CreateStaticProperties puts this same object into the frame.
            /// </summary>
            public static TextValue StaticProperty = new TextValue("initalValue");            
        }

        /// <summary>
        /// The object-taking constructor overload is not supported and fails on every call.
        /// </summary>
        public override Value InvokeConstructor(object value) {
            throw new ExecutionProblem(Severity.Fatal, Error.UndefinedBuiltinMethod);
        }

        // constructor
        public LibExample(Registry registry) : base(registry, KlassName, KlassAlias)
        {
        }

        // Called when static properties must be created.
        override public void CreateStaticProperties(Frame frame){
            // Runs the base setup for the class frame before the three symbols are added to
            // this.frame.
            base.CreateStaticProperties(frame, KlassName);
            
            // special property to access directly the static interface of a the class        
            this.frame.Symbols.Add("@instance", null, new ReferenceValue(this.typeId, new Reference(instance)));
            this.frame.Symbols.Add(staticMethodName,   staticMethodAlias,   new ReferenceValue(this.typeId, new Reference(staticMethod)));
            this.frame.Symbols.Add(staticPropertyName, staticPropertyAlias, LibExample.Instance.StaticProperty);
        }

        public override Value InvokeStaticMethod(int methodId, List<Expression> arguments){
            switch (methodId) {
                case staticMethod:
                    return Instance.StaticMethod(this.registry, arguments);
                default:
                    throw new ExecutionProblem(Severity.Fatal, Error.UndefinedBuiltinMethod);
            }
        }

        /// <summary>
        /// Both subscript members cast the handle's library object to Instance, so a handle of
        /// another kind throws InvalidCastException.
        /// </summary>
        public override Value ReadSubscriptProperty(Value handle, Value idx){
            return ((Instance)handle.AsReference().LibraryInstance).ReadSubscript(handle, idx);
        }
        
        public override void UpdateSubscriptProperty(Value handle, Value idx, Value value){
            ((Instance)handle.AsReference().LibraryInstance).UpdateSubscript(handle, idx, value);
        }
        
        /// <summary>
        /// Each construction creates a separate Instance with its own list, returned as a reference
        /// tagged with this class's typeId.
        /// </summary>
        public override Value InvokeConstructor(List<Expression> arguments){
            var reference = new Reference(new Instance(registry, arguments));   
            return new ReferenceValue(typeId, reference);
        }

        public override Value ReadInstanceProperty(Value handle, string propertyName){
            switch (propertyName){
                case instancePropertyName:
                case instancePropertyAlias:
                    return ((Instance)handle.AsReference().LibraryInstance).InstanceProperty;
                case instanceMethodName:
                case instanceMethodAlias:
                    // Reading the method's name yields the handle itself, not a separate method
                    // object.
                    return handle;
                default:
                    throw new ExecutionProblem(Severity.Fatal, Error.UndefinedBuiltinMethod);
            }
        }

        /// <summary>
        /// Only the instance property is writable; any other name, including the method name,
        /// raises a fatal error.
        /// </summary>
        public override void UpdateInstanceProperty(Value handle, string propertyName, Value value){
            switch (propertyName){
                case instancePropertyName:
                case instancePropertyAlias:
                    ((Instance)handle.AsReference().LibraryInstance).InstanceProperty = value;
                    break;
                default:
                    throw new ExecutionProblem(Severity.Fatal, Error.UndefinedBuiltinMethod);
            }
        }

        /// <summary>
        /// Routes the name or its alias to Instance.InstanceMethod, passing the handle along.
        /// </summary>
        public override Value InvokeInstanceMethod(
            Value handle, string methodName, List<Expression> arguments)
        {
            switch (methodName)
            {
                case instanceMethodName:
                case instanceMethodAlias:
                    return ((Instance)handle.AsReference().LibraryInstance).InstanceMethod(handle, arguments);
                default:
                    throw new ExecutionProblem(Severity.Fatal, Error.UndefinedBuiltinMethod);
            }
        }
    }
}
