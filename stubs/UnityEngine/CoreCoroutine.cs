// Stand-in for the Unity engine: coroutines and the things they wait for (WaitForSeconds, end of frame, other coroutines).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal bool m_Finished;
		internal bool m_WaitEndOfFrame;
		internal int m_LastStepFrame;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		float m_WaitUntil = float.NegativeInfinity;
		object m_WaitFor;
		List<Coroutine> m_Waiters;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			m_Owner = owner;
			m_Routine = routine;
			m_MethodName = methodName;
			m_Stack.Push(routine);
		}

		internal void Stop()
		{
			m_Finished = true;
			m_Stack.Clear();
			m_WaitFor = null;
		}

		internal bool IsReady(int frame)
		{
			if (m_Finished || m_LastStepFrame >= frame)
			{
				return false;
			}
			if (m_WaitFor != null)
			{
				Coroutine other = m_WaitFor as Coroutine;
				if (other != null)
				{
					return other.m_Finished;
				}
				WWW www = m_WaitFor as WWW;
				if (www != null)
				{
					return www.isDone;
				}
				AsyncOperation op = m_WaitFor as AsyncOperation;
				if (op != null)
				{
					return op.isDone;
				}
				return true;
			}
			return Time.time >= m_WaitUntil;
		}

		// Runs the routine until its next yield (or its end) and records what it waits for.
		internal void Step()
		{
			if (m_Finished)
			{
				return;
			}
			m_LastStepFrame = Time.frameCount;
			m_WaitFor = null;
			m_WaitUntil = float.NegativeInfinity;
			int guard = 0;
			while (m_Stack.Count > 0)
			{
				if (m_Owner.m_Destroyed)
				{
					Stop();
					return;
				}
				IEnumerator top = m_Stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e, m_Owner);
					Stop();
					return;
				}
				if (m_Finished)
				{
					// Stopped from inside its own body.
					return;
				}
				if (!moved)
				{
					m_Stack.Pop();
					continue;
				}
				object current = top.Current;
				if (current == null)
				{
					return;
				}
				IEnumerator nested = current as IEnumerator;
				if (nested != null)
				{
					if (++guard > 10000)
					{
						Debug.LogError("Coroutine nests too deeply; stopped.");
						Stop();
						return;
					}
					m_Stack.Push(nested);
					continue;
				}
				Coroutine other = current as Coroutine;
				if (other != null)
				{
					if (other == this || other.m_Finished)
					{
						// Already done: resume next frame.
						return;
					}
					m_WaitFor = other;
					if (other.m_Waiters == null)
					{
						other.m_Waiters = new List<Coroutine>();
					}
					other.m_Waiters.Add(this);
					return;
				}
				WaitForSeconds wait = current as WaitForSeconds;
				if (wait != null)
				{
					m_WaitUntil = Time.time + wait.m_Seconds;
					return;
				}
				if (current is WaitForEndOfFrame)
				{
					m_WaitEndOfFrame = true;
					return;
				}
				if (current is WWW || current is AsyncOperation)
				{
					m_WaitFor = current;
					return;
				}
				// Anything else (numbers, WaitForFixedUpdate, ...): the next frame.
				return;
			}
			m_Finished = true;
			// Coroutines waiting for this one go on at once, in the same frame.
			if (m_Waiters != null)
			{
				List<Coroutine> waiters = m_Waiters;
				m_Waiters = null;
				foreach (Coroutine w in waiters)
				{
					if (!w.m_Finished && ReferenceEquals(w.m_WaitFor, this))
					{
						w.Step();
					}
				}
			}
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;

		internal AsyncOperation()
		{
		}

		public bool isDone
		{
			get { return m_IsDone; }
		}

		public float progress
		{
			// Only 0 or 1 in this stub, where Unity reports values in between while the operation
			// runs.
			get { return m_IsDone ? 1f : 0f; }
		}

		public int priority { get; set; }

		internal void Complete()
		{
			m_IsDone = true;
		}
	}
}
