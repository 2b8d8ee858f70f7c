/*
 * Lets one registration carry several typed handlers for a UI event. The base class holds the
 * delegate list, and the generic subclass invokes each handler with the arguments cast to its
 * type.
 */
using System;
using System.Collections.Generic;

namespace Sims3.UI
{
	internal abstract class UIEventHandlerGlueBase
	{
		protected List<Delegate> mEventHandlers;

		/// <summary>
		/// True once every handler has been removed.
		/// </summary>
		public bool IsEmpty => mEventHandlers.Count == 0;

		public abstract System.Type EventArgsType { get; }

		public UIEventHandlerGlueBase(Delegate eventHandler)
		{
			mEventHandlers = new List<Delegate>();
			mEventHandlers.Add(eventHandler);
		}

		public abstract void Invoke(WindowBase sender, UIEventArgs args);
	}
	internal class UIEventHandlerGlue<ArgsType> : UIEventHandlerGlueBase where ArgsType : UIEventArgs
	{
		public override System.Type EventArgsType => typeof(ArgsType);

		public UIEventHandlerGlue(UIEventHandler<ArgsType> eventHandler)
			: base((Delegate)eventHandler)
		{
		}

		/// <summary>
		/// Runs handlers in the order they were added. If args is not an ArgsType, the as cast
		/// hands each handler null.
		/// </summary>
		public override void Invoke(WindowBase sender, UIEventArgs args)
		{
			foreach (Delegate eventHandler in mEventHandlers)
			{
				if (eventHandler is UIEventHandler<ArgsType> handler)
				{
					handler(sender, args as ArgsType);
				}
			}
		}

		/// <summary>
		/// Builds a new list instead of changing the old one, so an Invoke already looping over the
		/// old list is not disturbed by an add or remove.
		/// </summary>
		public void AddDelegate(UIEventHandler<ArgsType> callback)
		{
			mEventHandlers = new List<Delegate>(mEventHandlers);
			mEventHandlers.Add(callback);
		}

		public void RemoveDelegate(UIEventHandler<ArgsType> callback)
		{
			mEventHandlers = new List<Delegate>(mEventHandlers);
			// Removes only the first matching delegate, so a callback added twice needs two
			// removals.
			mEventHandlers.Remove(callback);
		}
	}
}
