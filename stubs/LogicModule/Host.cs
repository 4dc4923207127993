// Stand-in for the logic engine's host (the engine cannot be had here): the node context with its type service
// and a scheduler on a virtual clock, and NodeHost, which creates one node, sets its ports from text, starts it,
// sends it input telegrams and advances the clock.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LogicModule.ObjectModel;
using LogicModule.ObjectModel.TypeSystem;

namespace LogicModule.Host
{
    public class TypeService : ITypeService
    {
        public BoolValueObject CreateBool(string portType, string name, bool? defaultValue)
        {
            return new BoolValueObject(name, defaultValue);
        }

        public IntValueObject CreateInt(string portType, string name, int? defaultValue, string unit)
        {
            return new IntValueObject(name, defaultValue);
        }

        public DoubleValueObject CreateDouble(string portType, string name, double? defaultValue)
        {
            return new DoubleValueObject(name, defaultValue);
        }

        public EnumValueObject CreateEnum(string portType, string name, string[] modes, string initialValue)
        {
            return new EnumValueObject(name, modes, initialValue);
        }

        public StringValueObject CreateString(string portType, string name)
        {
            return new StringValueObject(name, null);
        }

        public TimeSpanValueObject CreateTimeSpan(string portType, string name, TimeSpan? defaultValue)
        {
            return new TimeSpanValueObject(name, defaultValue);
        }

        public IValueObject CreateValueObject(string portType, string name, object defaultValue)
        {
            switch (portType)
            {
                case "bool":
                    return new BoolValueObject(name, defaultValue);
                case "ANY":
                    return new AnyValueObject(name, defaultValue);
                default:
                    throw new ArgumentException("unknown port type " + portType);
            }
        }
    }

    /// <summary>
    ///     A scheduler whose clock starts at the real time and moves only when <see cref="Advance"/> is called.
    /// </summary>
    public class VirtualScheduler : ISchedulerService
    {
        private readonly List<SchedulerToken> pending = new List<SchedulerToken>();

        public DateTime Now { get; private set; } = DateTime.Now;

        public SchedulerToken InvokeIn(TimeSpan delay, Action action)
        {
            var token = new SchedulerToken(Now + delay, action);
            pending.Add(token);
            return token;
        }

        public void Remove(SchedulerToken token)
        {
            pending.Remove(token);
        }

        /// <summary>
        /// Unlike a scheduler on the wall clock, due actions run only inside this call, earliest
        /// first, each with Now set to its own due time. The pending list is searched again after
        /// each action, so an action scheduled during the call that falls before the end also runs
        /// here.
        /// </summary>
        public void Advance(TimeSpan time)
        {
            var end = Now + time;
            SchedulerToken next;
            while ((next = pending.Where(token => token.Due <= end).OrderBy(token => token.Due).FirstOrDefault()) != null)
            {
                pending.Remove(next);
                Now = next.Due;
                next.Action();
            }
            Now = end;
        }
    }

    public class NodeContext(params object[] services) : INodeContext
    {
        public T GetService<T>()
        {
            return services.OfType<T>().First();
        }
    }

    public class NodeHost
    {
        private readonly VirtualScheduler scheduler = new VirtualScheduler();

        public NodeHost(Assembly nodeAssembly, string nodeClass)
        {
            var type = nodeAssembly.GetTypes().FirstOrDefault(t => t.Name == nodeClass && t.IsSubclassOf(typeof(LogicNodeBase)))
                ?? throw new ArgumentException("unknown node class " + nodeClass);
            Node = (LogicNodeBase)Activator.CreateInstance(type, new NodeContext(new TypeService(), scheduler));
        }

        public event Action<string, object> OutputSet;

        public LogicNodeBase Node { get; }

        public void Set(string port, string text)
        {
            var valueObject = Ports(null).FirstOrDefault(p => p.Name == port) ?? throw new ArgumentException("unknown port " + port);
            valueObject.SetFromText(text);
        }

        public void Start()
        {
            foreach (var output in Ports(typeof(OutputAttribute)))
            {
                output.ValueSet += (sender, e) => OutputSet?.Invoke(output.Name, e.NewValue);
            }
            Node.Startup();
        }

        public void Send(string port, string text)
        {
            Set(port, text);
            Node.Execute();
            foreach (var input in Ports(typeof(InputAttribute)))
            {
                input.WasSet = false;
            }
        }

        public void Advance(TimeSpan time)
        {
            scheduler.Advance(time);
        }

        private IEnumerable<IValueObject> Ports(Type attribute)
        {
            var ports = Node.GetType().GetProperties()
                .Where(property => attribute == null || property.IsDefined(attribute))
                .Select(property => property.GetValue(Node))
                .ToList();
            return ports.OfType<IValueObject>().Concat(ports.OfType<IEnumerable<IValueObject>>().SelectMany(list => list));
        }
    }
}
