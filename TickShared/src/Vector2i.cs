/*
 * Integer grid vector with value equality. Operators and helpers always build new instances, so
 * results never alias their inputs, though X and Y stay settable on any instance. It converts
 * explicitly to Unity's Vector2 and implicitly to and from SerialVector2i, passing null through.
 */
using System;
using UnityEngine;

namespace TickShared
{
	/// <summary>
	/// Integer tile coordinate (X column, Y row); a class, so "no position" can be null. NegativeOne (-1,-1) also means none.
	/// </summary>
	public class Vector2i : IEquatable<Vector2i>
	{
		public int X { get; set; }
		public int Y { get; set; }

		public Vector2i(int x, int y)
		{
			X = x;
			Y = y;
		}

		public Vector2i(SerialVector2i v) : this(v.X, v.Y) {}

		// Fresh instances: callers mutate what they get.
		public static Vector2i NegativeOne { get { return new Vector2i(-1, -1); } }
		public static Vector2i Zero { get { return new Vector2i(0, 0); } }
		public static Vector2i One { get { return new Vector2i(1, 1); } }

		/// <summary>
		/// Takes the sign of each axis, so (3, -5) gives (1, -1) and (0, 4) gives (0, 1); diagonals
		/// are not scaled to length one.
		/// </summary>
		public Vector2i Unitize { get { return new Vector2i(Math.Sign(X), Math.Sign(Y)); } }
		/// <summary>
		/// Manhattan length |X| + |Y|, so (3, -4) gives 7, not 5.
		/// </summary>
		public int Magnitude { get { return Math.Abs(X) + Math.Abs(Y); } }

		public static int ManhattanDistance(Vector2i a, Vector2i b)
		{
			return Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y);
		}

		public static bool InLine(Vector2i a, Vector2i b)
		{
			// True when the points share a column or a row; equal points count as in line.
			return a.X == b.X || a.Y == b.Y;
		}

		/// <summary>
		/// Rotates an offset given facing north (0,1) so that north maps onto direction.
		/// </summary>
		public static Vector2i CompassRotated(Vector2i direction, Vector2i offset)
		{
			// Facing north (0, 1) leaves the offset unchanged; facing east (1, 0), the forward
			// offset (0, 1) becomes (1, 0) and the right offset (1, 0) becomes (0, -1). Only unit
			// compass directions give a pure rotation.
			return new Vector2i(offset.X * direction.Y + offset.Y * direction.X, -offset.X * direction.X + offset.Y * direction.Y);
		}

		public static Vector2i Min(Vector2i a, Vector2i b) { return new Vector2i(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y)); }
		public static Vector2i Max(Vector2i a, Vector2i b) { return new Vector2i(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y)); }

		public static Vector2i operator +(Vector2i a, Vector2i b) { return new Vector2i(a.X + b.X, a.Y + b.Y); }
		public static Vector2i operator -(Vector2i a, Vector2i b) { return new Vector2i(a.X - b.X, a.Y - b.Y); }
		public static Vector2i operator *(Vector2i a, int s) { return new Vector2i(a.X * s, a.Y * s); }

		public static bool operator ==(Vector2i a, Vector2i b)
		{
			// The reference check makes two nulls equal; a single null is unequal to any vector,
			// and Equals(object) reaches here through the as-cast, so a non-Vector2i gives false.
			if (ReferenceEquals(a, b)) return true;
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(Vector2i a, Vector2i b) { return !(a == b); }

		public bool Equals(Vector2i other) { return this == other; }
		public override bool Equals(object obj) { return Equals(obj as Vector2i); }
		/// <summary>
		/// Equal vectors give equal hashes, as dictionary keys require; multiplying X by 7919 keeps
		/// (1, 0) apart from (0, 1).
		/// </summary>
		public override int GetHashCode() { return X * 7919 + Y; }
		public override string ToString() { return string.Format("({0}, {1})", X, Y); }

		public static explicit operator Vector2(Vector2i v) { return new Vector2(v.X, v.Y); }
		public static implicit operator SerialVector2i(Vector2i v) { return v == null ? null : new SerialVector2i { X = v.X, Y = v.Y }; }
		public static implicit operator Vector2i(SerialVector2i v) { return v == null ? null : new Vector2i(v.X, v.Y); }
	}
}
