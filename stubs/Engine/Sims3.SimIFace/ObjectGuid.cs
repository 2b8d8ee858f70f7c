// Stand-in for the host: the id of a simulator object (a task, a sim, a game object).
namespace Sims3.SimIFace
{
	/// <summary>
	/// ObjectFromId always gives null in this stub, unlike the game, which returns the object with
	/// this id as T.
	/// </summary>
	public struct ObjectGuid
	{
		public static readonly ObjectGuid InvalidObjectGuid = new ObjectGuid(0uL);

		public ulong Value;

		public ObjectGuid(ulong value)
		{
			Value = value;
		}

		public bool IsValid
		{
			get { return Value != 0uL; }
		}

		public int CompareTo(object obj)
		{
			return Value.CompareTo(((ObjectGuid)obj).Value);
		}

		public T ObjectFromId<T>() where T : class
		{
			return null;
		}

		public static bool operator ==(ObjectGuid a, ObjectGuid b)
		{
			return a.Value == b.Value;
		}

		public static bool operator !=(ObjectGuid a, ObjectGuid b)
		{
			return a.Value != b.Value;
		}

		public override bool Equals(object obj)
		{
			return obj is ObjectGuid && ((ObjectGuid)obj).Value == Value;
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public override string ToString()
		{
			return Value.ToString("X16");
		}
	}
}
