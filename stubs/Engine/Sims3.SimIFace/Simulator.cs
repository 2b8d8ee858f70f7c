// Stand-in for the host: the cooperative task scheduler, object creation and XML data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Xml;

namespace Sims3.SimIFace
{
	// Tasks take turns, one running at a time. Each task runs on a thread of its own, so that
	// Sleep can block it in the middle of Simulate; the frame pump (RunFrame) hands the turn to
	// each due task in order and waits until that task yields (Simulate returns or it sleeps).
	// Simulate is called again every frame until the task is destroyed.
	public static class Simulator
	{
		public class ObjectInitParameters
		{
			public bool SafeToRefresh;

			public ObjectInitParameters(ulong instanceId, Vector3 position, int level, Vector3 forward, HiddenFlags hiddenFlags)
			{
			}
		}

		private class Entry
		{
			public Task Task;
			public ObjectGuid Id;
			public ulong DueFrame;
			public ulong Order;
			public bool Stopped;
			public bool Disposed;
			public bool WakePending;
			public bool Finished;
			public Thread Thread;
			public SemaphoreSlim Resume = new SemaphoreSlim(0, 1);
		}

		private const ulong kNever = ulong.MaxValue;

		private static readonly object sLock = new object();
		private static readonly Dictionary<ulong, Entry> sEntries = new Dictionary<ulong, Entry>();
		private static readonly SemaphoreSlim sYielded = new SemaphoreSlim(0, 1);
		private static ulong sNextId = 1uL;
		private static ulong sFrame;
		private static ulong sOrder;
		private static Exception sFault;

		[ThreadStatic]
		private static Entry tCurrent;

		public static ObjectGuid CurrentTask
		{
			get { return (tCurrent != null) ? tCurrent.Id : ObjectGuid.InvalidObjectGuid; }
		}

		public static ObjectGuid AddObject(Task task)
		{
			lock (sLock)
			{
				if (task.ObjectId.IsValid && sEntries.ContainsKey(task.ObjectId.Value))
				{
					return task.ObjectId;
				}
				Entry entry = new Entry();
				entry.Task = task;
				entry.Id = new ObjectGuid(sNextId++);
				entry.DueFrame = sFrame + 1;
				entry.Order = ++sOrder;
				task.ObjectId = entry.Id;
				sEntries.Add(entry.Id.Value, entry);
				return entry.Id;
			}
		}

		// The task runs no more and is disposed (once). A task whose thread waits (asleep or
		// between two Simulate calls) is resumed on the next frame only to unwind: its Sleep
		// throws ResetException.
		public static void DestroyObject(ObjectGuid id)
		{
			Entry entry = StopEntry(id);
			if (entry == null || entry.Disposed)
			{
				return;
			}
			lock (sLock)
			{
				entry.Disposed = true;
				if (entry.Thread == null || entry.Finished)
				{
					sEntries.Remove(id.Value);
				}
			}
			entry.Task.Dispose();
		}

		// The task runs no more, but is not disposed.
		public static void DisableScript(ObjectGuid id)
		{
			StopEntry(id);
		}

		// Sleep(n) gives up the turn for n frames (0 and 1: until the next frame);
		// Sleep(uint.MaxValue) until Wake. Outside a task there is no turn to give up.
		public static void Sleep(uint frames)
		{
			Entry entry = tCurrent;
			if (entry == null)
			{
				return;
			}
			if (entry.Stopped)
			{
				throw new ResetException();
			}
			lock (sLock)
			{
				if (frames != uint.MaxValue)
				{
					entry.DueFrame = sFrame + Math.Max(frames, 1u);
				}
				else
				{
					entry.DueFrame = entry.WakePending ? sFrame + 1 : kNever;
				}
				entry.WakePending = false;
				entry.Order = ++sOrder;
			}
			YieldTurn(entry);
			if (entry.Stopped)
			{
				throw new ResetException();
			}
		}

		// The task runs again on the next frame. A wake for the running task itself ends its
		// next Sleep(uint.MaxValue) at the next frame.
		public static void Wake(ObjectGuid id)
		{
			lock (sLock)
			{
				Entry entry;
				if (!sEntries.TryGetValue(id.Value, out entry) || entry.Stopped)
				{
					return;
				}
				if (entry == tCurrent)
				{
					entry.WakePending = true;
					return;
				}
				if (entry.DueFrame > sFrame + 1)
				{
					entry.DueFrame = sFrame + 1;
					entry.Order = ++sOrder;
				}
			}
		}

		public static bool CheckYieldingContext()
		{
			return CheckYieldingContext(true);
		}

		// True inside a running task, where Sleep may be called. The stand-in answers by the
		// result only, whether or not the caller asks for the check to be reported.
		public static bool CheckYieldingContext(bool report)
		{
			return tCurrent != null;
		}

		// A debug log message of the host; the stand-in keeps no log.
		public static void CheckpointMessage(string message)
		{
		}

		public static uint TicksElapsed()
		{
			return (uint)sFrame;
		}

		// No world here: no object can be created.
		public static ObjectGuid CreateObject(ResourceKey key, object owner, ObjectInitParameters initParams)
		{
			return ObjectGuid.InvalidObjectGuid;
		}

		// The security system refuses here, as it must.
		public static bool DidSecuritySystemFail()
		{
			return true;
		}

		// Reads Data/<name>.xml under the application directory; no such file answers null.
		public static XmlDocument LoadXML(string name)
		{
			string path = Path.Combine(AppContext.BaseDirectory, "Data", name + ".xml");
			if (!File.Exists(path))
			{
				return null;
			}
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			return doc;
		}

		// The text the start set under "Simulator.LoadXMLString.0xINSTANCE" for the key's instance id
		// (a CAS part's design preset); none answers null.
		public static string LoadXMLString(ResourceKey key)
		{
			return UserToolUtils.CatalogAnswer<string>("Simulator.LoadXMLString.0x" + key.InstanceId.ToString("X"), null);
		}

		// The host's frame pump: runs every task that is due in this frame once, in the order in
		// which they became due. Tasks added or woken during the frame run in the next one. A
		// fault that escapes a task's Simulate destroys that task and is thrown here at the end
		// of the frame.
		public static void RunFrame()
		{
			List<Entry> due = new List<Entry>();
			lock (sLock)
			{
				sFrame++;
				foreach (Entry entry in sEntries.Values)
				{
					if (entry.DueFrame <= sFrame)
					{
						due.Add(entry);
					}
				}
			}
			due.Sort(delegate(Entry a, Entry b) { return a.Order.CompareTo(b.Order); });
			foreach (Entry entry in due)
			{
				if (entry.DueFrame > sFrame || entry.Finished || (entry.Stopped && entry.Thread == null))
				{
					continue;
				}
				if (entry.Thread == null)
				{
					entry.Thread = new Thread(RunTask);
					entry.Thread.IsBackground = true;
					entry.Thread.Name = "Task " + entry.Id.Value;
					entry.Thread.Start(entry);
				}
				else
				{
					entry.Resume.Release();
				}
				sYielded.Wait();
			}
			Exception fault = sFault;
			sFault = null;
			if (fault != null)
			{
				ExceptionDispatchInfo.Capture(fault).Throw();
			}
		}

		private static void RunTask(object state)
		{
			Entry entry = (Entry)state;
			tCurrent = entry;
			try
			{
				while (!entry.Stopped)
				{
					try
					{
						entry.Task.Simulate();
					}
					catch (ResetException)
					{
					}
					catch (Exception e)
					{
						if (sFault == null)
						{
							sFault = e;
						}
						DestroyObject(entry.Id);
					}
					if (entry.Stopped)
					{
						break;
					}
					lock (sLock)
					{
						entry.DueFrame = sFrame + 1;
						entry.Order = ++sOrder;
					}
					YieldTurn(entry);
				}
			}
			finally
			{
				lock (sLock)
				{
					entry.Finished = true;
					if (entry.Disposed)
					{
						sEntries.Remove(entry.Id.Value);
					}
				}
				tCurrent = null;
				sYielded.Release();
			}
		}

		private static void YieldTurn(Entry entry)
		{
			sYielded.Release();
			entry.Resume.Wait();
		}

		private static Entry StopEntry(ObjectGuid id)
		{
			lock (sLock)
			{
				Entry entry;
				if (!sEntries.TryGetValue(id.Value, out entry))
				{
					return null;
				}
				if (!entry.Stopped)
				{
					entry.Stopped = true;
					if (entry.Thread != null && !entry.Finished && entry != tCurrent)
					{
						entry.DueFrame = sFrame + 1;
						entry.Order = ++sOrder;
					}
				}
				return entry;
			}
		}
	}
}
