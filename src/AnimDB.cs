/*
 * Holds animation clip records and contact records and converts them to and from a binary stream.
 * Serialize writes the anim count and each AnimInfo, then the contact count and each ContactInfo,
 * then a block of padding words. Deserialize reads the same sequence back up to the end of the
 * contacts, so both sides must keep field order and types in step. Round passes every stored time
 * and vector through Round extension calls.
 */
using System.IO;
using UnityEngine;
using System.Collections.Generic;

public class AnimDB
{
	/// <summary>
	/// One clip record. Serialize and Round read rootMotion.Length and ballMotion.Length directly,
	/// so both arrays must be non-null before either is called.
	/// </summary>
	public class AnimInfo
	{
		public int hash;
		public string name;
		public float clipLength;
		public float ballReleaseTime;
		public Vector3[] rootMotion;
		public Vector3[] ballMotion;

		public void Serialize( BinaryWriter w )
		{
			w.Write( hash );
			// BinaryWriter writes the string with a length prefix, which ReadString in Deserialize
			// consumes.
			w.Write( name );
			w.Write( clipLength );
			w.Write( ballReleaseTime );
			// Each array is stored as an Int32 count followed by three Singles per element, 4 +
			// 12*n bytes. For example, 10 root samples take 124 bytes.
			w.Write( rootMotion.Length );
			for( int i=0; i < rootMotion.Length; ++i )
			{
				w.Write( rootMotion[i].x );
				w.Write( rootMotion[i].y );
				w.Write( rootMotion[i].z );
			}
			w.Write( ballMotion.Length );
			for( int i=0; i < ballMotion.Length; ++i )
			{
				w.Write( ballMotion[i].x );
				w.Write( ballMotion[i].y );
				w.Write( ballMotion[i].z );
			}
		}

		public void Deserialize( BinaryReader r )
		{
			hash = r.ReadInt32();
			name = r.ReadString();
			clipLength = r.ReadSingle();
			ballReleaseTime = r.ReadSingle();
			// Arrays are reallocated from the stored count, replacing whatever the instance held
			// before.
			int count = r.ReadInt32();
			rootMotion = new Vector3[count];
			for( int i=0; i < count; ++i )
			{
				float x = r.ReadSingle();
				float y = r.ReadSingle();
				float z = r.ReadSingle();
				rootMotion[i] = new Vector3( x, y, z );
			}
			count = r.ReadInt32();
			ballMotion = new Vector3[count];
			for( int i=0; i < count; ++i )
			{
				float x = r.ReadSingle();
				float y = r.ReadSingle();
				float z = r.ReadSingle();
				ballMotion[i] = new Vector3( x, y, z );
			}
		}

		public void Round()
		{
			// Clip times and motion vectors use a factor of 100 with the Round extension.
			// ContactInfo uses 1000 for its time.
			clipLength = clipLength.Round( 100 );
			ballReleaseTime = ballReleaseTime.Round( 100 );
			for( int i=0; i < rootMotion.Length; ++i )
			{
				rootMotion[i] = rootMotion[i].Round( 100 );
			}
			for( int i=0; i < ballMotion.Length; ++i )
			{
				ballMotion[i] = ballMotion[i].Round( 100 );
			}
		}
	};
	
	public class ContactInfo
	{
		public int animIdx;
		public float time;
		public Vector3 position;
		public int flags;

		/// <summary>
		/// The debug counters are not written or read by Serialize and Deserialize, so they start
		/// at zero on a freshly loaded record.
		/// </summary>
		public int debugChosenCount;
		public int debugTooLateCount;
		public int debugOutOfPlayCount;
		public int debugFailCount;
		public int debugDeflectionCount;
		public int debugGoodCount;

		public void Serialize( BinaryWriter w )
		{
			w.Write( animIdx );
			w.Write( time );
			w.Write( position.x );
			w.Write( position.y );
			w.Write( position.z );
			w.Write( flags );
		}
		
		public void Deserialize( BinaryReader r )
		{
			animIdx = r.ReadInt32();
			time = r.ReadSingle();
			position.x = r.ReadSingle();
			position.y = r.ReadSingle();
			position.z = r.ReadSingle();
			flags = r.ReadInt32();
		}

		public void Round()
		{
			time = time.Round( 1000 );
			position = position.Round( 100 );
		}
	};

	public List<AnimInfo> anims = new List<AnimInfo>();
	public List<ContactInfo> contacts = new List<ContactInfo>();

	public void Round()
	{
		for( int i=0; i < anims.Count; ++i )
		{
			anims[i].Round();
		}
		for( int i=0; i < contacts.Count; ++i )
		{
			contacts[i].Round();
		}
	}

	public void Dump()
	{
		for( int i=0; i < anims.Count; ++i )
		{
		}
		for( int i=0; i < contacts.Count; ++i )
		{
		}
	}

	/// <summary>
	/// Measures the serialized size by running the full Serialize into a MemoryStream. The result
	/// therefore includes the padding and costs as much as a real write.
	/// </summary>
	public long SerializeDataLength()
	{
		long retLength = 0;
		using( MemoryStream ms = new MemoryStream() )
		{
			using( BinaryWriter w = new BinaryWriter( ms ) )
			{
				Serialize( w );
				w.Flush();
				ms.Flush();
				retLength = w.BaseStream.Length;
			}
		}
		return retLength;
	}

	/// <summary>
	/// The padding is 4096 uint words of 4 bytes each, 16384 bytes after the contacts.
	/// </summary>
	public void Serialize( BinaryWriter w )
	{
		w.Write( anims.Count );
		for( int i=0; i < anims.Count; ++i )
		{
			anims[i].Serialize( w );
		}
		w.Write( contacts.Count );
		for( int i=0; i < contacts.Count; ++i )
		{
			contacts[i].Serialize( w );
		}
		// 16KB of padding after the AnimDB payload
		for( int i=0; i < (1024*4); ++i )
			w.Write( 0xABCDEF01 );
	}

	/// <summary>
	/// Reads counts and records in the order Serialize wrote them. Each list is cleared just before
	/// its own records are read, and the trailing padding is not consumed.
	/// </summary>
	public void Deserialize( BinaryReader r )
	{
		int count = r.ReadInt32();
		anims.Clear();
		for( int i=0; i < count; ++i )
		{
			AnimInfo inf = new AnimInfo();
			inf.Deserialize( r );
			anims.Add( inf );
		}
		count = r.ReadInt32();
		contacts.Clear();
		for( int i=0; i < count; ++i )
		{
			ContactInfo inf = new ContactInfo();
			inf.Deserialize( r );
			contacts.Add( inf );
		}
	}
}
