// Stand-in for the host platform (not the real thing): form operations (the bill's save), their
// service plug-ins and validators, the interaction exception that stops them, and the part of the
// host's save that runs them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;

namespace Kingdee.BOS.Core.DynamicForm.PlugIn
{
    /// <summary>Base of the plug-ins of an operation (run by the host for the form's data, not by the form).</summary>
    public abstract class AbstractOperationServicePlugIn
    {
        public virtual void BeginOperationTransaction(BeginOperationTransactionArgs e) { }
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    public class BeginOperationTransactionArgs : EventArgs { }

    public class AfterDoOperationEventArgs : EventArgs { }
}

namespace Kingdee.BOS.Core.Bill.PlugIn.Args
{
    public class AfterSaveEventArgs : EventArgs { }
}

namespace Kingdee.BOS.Core
{
    /// <summary>A data object an operation works on.</summary>
    public class ExtendedDataEntity
    {
        public ExtendedDataEntity(DynamicObject dataEntity) { this.DataEntity = dataEntity; }

        public DynamicObject DataEntity { get; private set; }
    }
}

namespace Kingdee.BOS.Core.Validation
{
    public class ValidateContext { }

    /// <summary>A check an operation runs on its data objects before it saves them.</summary>
    public abstract class AbstractValidator
    {
        public abstract void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx);
    }
}

namespace Kingdee.BOS.Core.Interaction
{
    /// <summary>What the user is asked when an interaction exception stops an operation.</summary>
    public class InteractionContext
    {
        public string SimpleMessage { get; set; }
    }

    /// <summary>Stops an operation to put a question or a note to the user.</summary>
    public class KDInteractionException : Exception
    {
        public KDInteractionException(string message) : base(message) { }

        public InteractionContext InteractionContext { get; private set; } = new InteractionContext();
    }
}

namespace HostStandIn
{
    /// <summary>
    /// The part of the host's save (the user's click on the bar item tbSave) before the data object
    /// is stored: the validators and operation plug-ins the form description names ("operations":
    /// {"Save": {"validators": [class], "plugins": [class]}}, full class names; the plug-ins are made
    /// once per open form), then BeginOperationTransaction. An interaction exception stops the save
    /// (false) and its message is shown ("interaction: ...").
    /// </summary>
    public static class Operation
    {
        private static readonly ConditionalWeakTable<FormView, List<AbstractOperationServicePlugIn>> PlugIns = new ConditionalWeakTable<FormView, List<AbstractOperationServicePlugIn>>();

        public static bool BeginSave(FormView view)
        {
            var operation = view.Description?["operations"]?["Save"];
            var plugins = PlugIns.GetValue(view, v => Names(operation?["plugins"]).Select(n => (AbstractOperationServicePlugIn)Activator.CreateInstance(Type(n))).ToList());
            var data = view.Model.DataObject;
            try
            {
                foreach (var name in Names(operation?["validators"]))
                    ((AbstractValidator)Activator.CreateInstance(Type(name))).Validate(new[] { new ExtendedDataEntity(data) }, new ValidateContext(), view.Context);
                foreach (var plugin in plugins) plugin.BeginOperationTransaction(new BeginOperationTransactionArgs());
            }
            catch (KDInteractionException e)
            {
                Host.Write("interaction: " + (e.InteractionContext.SimpleMessage ?? e.Message));
                return false;
            }
            return true;
        }

        private static IEnumerable<string> Names(JToken list) => (list as JArray ?? new JArray()).Select(n => (string)n);

        private static Type Type(string name)
            => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null) ?? throw new ArgumentException("No class " + name);
    }
}
