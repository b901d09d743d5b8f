// Stand-in for Svelto: service layer, task runner and signal chain.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Svelto.ServiceLayer
{
    public class ServiceBehaviour
    {
        public Exception exceptionThrown;
        public string errorBody;
    }

    public class ServiceAnswer<T>(Action<T> succeed, Action<ServiceBehaviour> failed = null)
    {
        public readonly Action<T> succeed = succeed;
        public readonly Action<ServiceBehaviour> failed = failed;
    }

    public class ServiceAnswer(Action succeed, Action<ServiceBehaviour> failed = null) : ServiceAnswer<object>(data => succeed(), failed)
    {
    }

    public interface IServiceRequest<T>
    {
        void SetAnswer(ServiceAnswer<T> answer);
        void Execute();
    }

    public class ServiceRequestFactory
    {
        private readonly Dictionary<Type, Type> _relations = new Dictionary<Type, Type>();

        protected void AddRelation<I, T>() where T : I, new() => _relations[typeof(I)] = typeof(T);
        public I Create<I>() => (I)Activator.CreateInstance(_relations[typeof(I)]);
    }
}

namespace Svelto.Tasks
{
    public interface ITaskRoutine
    {
        void Stop();
    }

    public class TaskRunner
    {
        public static readonly TaskRunner Instance = new TaskRunner();
        private readonly List<Routine> _routines = new List<Routine>();

        public ITaskRoutine Run(IEnumerator task)
        {
            var routine = new Routine(task);
            _routines.Add(routine);
            return routine;
        }

        public static void StopAndCleanupAllDefaultSchedulers() => Instance._routines.ForEach(r => r.Stop());

        /// <summary>
        /// Routines advance only when Step is called; Svelto's TaskRunner steps them on its own
        /// scheduler.
        /// </summary>
        internal void Step() => _routines.ToList().FindAll(r => !r.Step()).ForEach(r => _routines.Remove(r));

        private class Routine(IEnumerator task) : ITaskRoutine
        {
            private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>(new[] { task });

            public void Stop() => _stack.Clear();

            public bool Step()
            {
                try
                {
                    while (_stack.Count > 0)
                    {
                        var task = _stack.Peek();
                        if (!task.MoveNext())
                        {
                            _stack.Pop();
                        }
                        else if (task.Current is IEnumerator nested)
                        {
                            _stack.Push(nested);
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                return false;
            }
        }
    }
}

namespace Svelto.UI.Comms.SignalChain
{
    public class BubbleSignal<T> where T : Component
    {
        private readonly Transform _transform;

        public BubbleSignal(Transform transform) => _transform = transform;

        public void TargetedDispatch<M>(M message)
        {
            for (var t = _transform; t != null; t = t.parent)
            {
                var target = t.GetComponent<T>();
                if (target != null)
                {
                    Engine.Call(target, message as string);
                    return;
                }
            }
        }
    }
}
