// Stand-in for the host tool's API: what the host gives basic-software plug-ins.
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.CmnEcuConfigBaseServices;
using torneTec.SystemDesk.Core.Messages;

namespace torneTec.SystemDesk.Libraries.BSWPluginBase
{
    /// <summary>
    /// How a plug-in shows its messages.
    /// </summary>
    public enum PluginMessageMode
    {
        /// <summary>The user sees the messages in an interactive form.</summary>
        InteractiveForm,
        /// <summary>The messages are only logged.</summary>
        Batch
    }

    /// <summary>
    /// Hands a plug-in's messages on; the stand-in writes one line a message to standard output.
    /// </summary>
    public class MessageWrapper
    {
        private readonly bool runsInteractive;

        /// <summary>
        /// Creates the wrapper for an interactive or a non-interactive run.
        /// </summary>
        public MessageWrapper(bool runsInteractive)
        {
            this.runsInteractive = runsInteractive;
        }

        /// <summary>
        /// Writes the message: its kind, module, numbers, code, dialog format, where it goes and its parameters.
        /// </summary>
        public void Submit(Message message)
        {
            string target = runsInteractive && message.DialogFormat == DialogFormat.PopupOnly ? "interactive form" : "log";
            string line = string.Format("{0} {1} {2}-{3}-{4} {5} to {6}", message.Kind, message.ModuleName,
                message.MainModuleNumber, message.SubModuleNumber, message.MessageCode, message.DialogFormat, target);
            foreach (KeyValuePair<string, string> parameter in message.Parameters)
            {
                line += " [" + parameter.Key + " <" + parameter.Value + ">]";
            }
            Console.WriteLine(line);
        }
    }

    /// <summary>
    /// Keeps a list of containers in step: the containers neither created nor got during its
    /// life are removed when it is disposed.
    /// </summary>
    public class SynchronizedContainerList<T> : IDisposable
        where T : class, IModuleContainer
    {
        private readonly IContainers<T> containers;
        private readonly List<T> used = new List<T>();

        /// <summary>
        /// Creates the list over the given containers.
        /// </summary>
        public SynchronizedContainerList(IContainers<T> containers)
        {
            this.containers = containers;
        }

        /// <summary>
        /// Returns the container of that name, created when missing.
        /// </summary>
        public T CreateOrGetContainer(string name)
        {
            T container = containers.FirstOrDefault(c => c.Name == name) ?? containers.AddNew(name);
            used.Add(container);
            return container;
        }

        /// <summary>
        /// Removes the containers that were neither created nor got.
        /// </summary>
        public void Dispose()
        {
            foreach (T container in containers.Where(c => !used.Contains(c)).ToList())
            {
                containers.Remove(container);
            }
        }
    }
}
