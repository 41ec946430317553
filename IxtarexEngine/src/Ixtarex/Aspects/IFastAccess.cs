using System;

namespace Ixtarex.Aspects
{
	/// <summary>
	/// Reads and writes [FastAccess] members by token, without reflection. A token comes from
	/// the type's GetFastAccessToken: the member's number, with in its top byte the level of the
	/// class that declares it (0 for the object's own class, 1 for its base, ...); a class hands
	/// a token of a deeper level on to its base with the level less one.
	/// </summary>
	public interface IFastAccess
	{
		void SetFastValue(int token, int level, object value);

		object GetFastValue(int token, int level);
	}

	/// <summary>
	/// A member of a class: "[assembly]namespace.class" and the member's name.
	/// </summary>
	public struct FastTokenKey : IEquatable<FastTokenKey>
	{
		public FastTokenKey(string typeKey, string memberName)
		{
			TypeKey = typeKey;
			MemberName = memberName;
		}

		public string TypeKey { get; private set; }

		public string MemberName { get; private set; }

		public bool Equals(FastTokenKey other)
		{
			return TypeKey == other.TypeKey && MemberName == other.MemberName;
		}

		public override bool Equals(object obj)
		{
			return obj is FastTokenKey other && Equals(other);
		}

		public override int GetHashCode()
		{
			return (TypeKey ?? "").GetHashCode() * 31 + (MemberName ?? "").GetHashCode();
		}

		public override string ToString()
		{
			return $"{TypeKey}.{MemberName}";
		}
	}

	/// <summary>
	/// A token that no class of the object knows.
	/// </summary>
	public class FastAccessException : Exception
	{
		public FastAccessException(int token) : base($"No member has the fast access token 0x{token:X8}.")
		{
			Token = token;
		}

		public int Token { get; private set; }
	}
}
