using System.Collections.Generic;
using libEmal.Ast;
using libEmal.Execution;

namespace libEmal.Library
{
    /// <summary>
    /// Base of the library classes. The constructor registers the class; Boot then hands it its
    /// type frame through CreateStaticProperties, and the evaluator routes a script's uses of the
    /// class and its instances to the overrides.
    /// </summary>
    public abstract class BaseKlass
    {
        public readonly int typeId;
        public readonly Registry registry;
        public Frame frame;

        protected BaseKlass(Registry registry, string name, string alias)
        {
            this.registry = registry;
            typeId = registry.Register(name, alias, this);
        }

        public abstract void CreateStaticProperties(Frame frame);

        public void CreateStaticProperties(Frame frame, string name)
        {
            this.frame = frame;
            this.frame.Name = name;
        }

        public abstract Value InvokeConstructor(object value);
        public abstract Value InvokeConstructor(List<Expression> arguments);
        public abstract Value InvokeStaticMethod(int methodId, List<Expression> arguments);
        public abstract Value ReadSubscriptProperty(Value handle, Value idx);
        public abstract void UpdateSubscriptProperty(Value handle, Value idx, Value value);
        public abstract Value ReadInstanceProperty(Value handle, string propertyName);
        public abstract void UpdateInstanceProperty(Value handle, string propertyName, Value value);
        public abstract Value InvokeInstanceMethod(Value handle, string methodName, List<Expression> arguments);
    }
}
