// Stand-in for the logic engine's SDK (the engine and its SDK cannot be had here): the node base class,
// the node context, the port attributes, the scheduler service and the helper extensions, with only the
// members that the nodes call.
using System;

namespace LogicModule.ObjectModel
{
    public abstract class LogicNodeBase
    {
        protected LogicNodeBase()
        {
        }

        protected LogicNodeBase(INodeContext context)
        {
        }

        public virtual void Startup()
        {
        }

        public abstract void Execute();

        public virtual string Localize(string language, string key)
        {
            return key;
        }
    }

    public interface INodeContext
    {
        T GetService<T>();
    }

    [AttributeUsage(AttributeTargets.Property)]
    public abstract class PortAttribute : Attribute
    {
        public bool IsDefaultShown { get; set; }

        public int DisplayOrder { get; set; }

        public int InitOrder { get; set; }

        public bool IsRequired { get; set; }
    }

    public sealed class InputAttribute : PortAttribute
    {
        public bool IsInput { get; set; }
    }

    public sealed class OutputAttribute : PortAttribute
    {
    }

    public sealed class ParameterAttribute : PortAttribute
    {
    }

    public interface ISchedulerService
    {
        DateTime Now { get; }

        SchedulerToken InvokeIn(TimeSpan delay, Action action);

        void Remove(SchedulerToken token);
    }

    public sealed class SchedulerToken
    {
        internal SchedulerToken(DateTime due, Action action)
        {
            Due = due;
            Action = action;
        }

        internal DateTime Due { get; }

        internal Action Action { get; }
    }
}

namespace LogicModule.Nodes.Helpers
{
    public static class NodeHelperExtensions
    {
        public static void ThrowIfNull(this object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static class YesNoEnum
        {
            public static readonly string[] AllowedValues = { "Yes", "No" };
        }
    }
}
