using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Cooperative scheduler: a stack of procs (iterators). The code before a proc's first
/// `yield return initialised` or `immediate` is its setup and runs as soon as the proc starts; after
/// initialised the body goes on at the next ProcExec, after immediate in the same call. Yielding an
/// IEnumerable runs it as a child on top of the stack, and the parent resumes when it ends; yielding
/// null waits one ProcExec. Queued messages go to the handlers of the innermost proc first: true
/// consumes the message, false passes it outward.
/// </summary>
public class ProcThread {
	public static readonly object initialised = new object();
	public static readonly object immediate = new object();

	class Proc {
		public ProcThread thread;
		public IEnumerator body;
		public bool alive = true;
		public int waitedAt = -1;
		public List<KeyValuePair<Type, Func<ProcMessage, bool>>> handlers = new List<KeyValuePair<Type, Func<ProcMessage, bool>>>();
		public List<Func<bool>> exits = new List<Func<bool>>();
		public List<Func<bool>> queries = new List<Func<bool>>();
		public List<ProcThread> threads = new List<ProcThread>();
	}

	// The proc whose code runs now. It is shared by all threads, because a child proc may belong to
	// another object than the stack that runs it.
	static Proc running;

	readonly List<Proc> stack = new List<Proc>();
	readonly List<ProcMessage> queue = new List<ProcMessage>();
	int execCount;

	Proc owner { get { return running ?? ( stack.Count > 0 ? stack[stack.Count - 1] : null ); } }

	public bool interruptible {
		get { return stack.TrueForAll( p => p.queries.TrueForAll( q => q() ) ); }
	}

	public void AddProc( IEnumerable proc ) {
		stack.Add( new Proc { thread = this, body = proc.GetEnumerator() } );
		Run( stack.Count - 1 );
	}

	public void AddThread( ProcThread thread ) {
		owner.threads.Add( thread );
	}

	public void ProcExec() {
		execCount++;
		var messages = queue.ToArray();
		queue.Clear();
		foreach( var m in messages ) Deliver( m );
		foreach( var p in stack.ToArray() ) {
			foreach( var t in p.threads.ToArray() ) {
				if( p.alive ) t.ProcExec();
			}
		}
		Run( 0 );
	}

	// Steps the top of the stack until a proc waits; a proc that ends hands on to its parent while
	// the parent is above floor.
	void Run( int floor ) {
		while( stack.Count > floor ) {
			var p = stack[stack.Count - 1];
			if( p.waitedAt == execCount ) return;
			var outer = running;
			running = p;
			bool more;
			try { more = p.body.MoveNext(); } finally { running = outer; }
			if( !p.alive ) continue;
			if( !more ) { Terminate( p ); continue; }
			var yielded = p.body.Current;
			if( yielded == immediate ) continue;
			if( yielded is IEnumerable child ) {
				stack.Add( new Proc { thread = this, body = child.GetEnumerator() } );
				continue;
			}
			p.waitedAt = execCount;
			return;
		}
	}

	void Deliver( ProcMessage m ) {
		for( int i = stack.Count - 1; i >= 0; i-- ) {
			if( i >= stack.Count ) continue;
			var p = stack[i];
			var h = p.handlers.FindLast( kv => kv.Key == m.GetType() ).Value;
			if( h == null ) continue;
			var outer = running;
			running = p;
			bool consumed;
			try { consumed = h( m ); } finally { running = outer; }
			if( consumed ) return;
		}
	}

	// Ends p and every proc above it, innermost first: their threads, then their OnExits.
	void Terminate( Proc p ) {
		int i = stack.IndexOf( p );
		if( i < 0 ) return;
		while( stack.Count > i ) {
			var q = stack[stack.Count - 1];
			stack.RemoveAt( stack.Count - 1 );
			q.alive = false;
			var outer = running;
			running = q;
			try {
				foreach( var t in q.threads ) t.Kill();
				foreach( var e in q.exits ) e();
			} finally { running = outer; }
		}
	}

	void Kill() {
		if( stack.Count > 0 ) Terminate( stack[0] );
	}

	public void On( Type type, Func<ProcMessage, bool> handler ) {
		owner.handlers.Add( new KeyValuePair<Type, Func<ProcMessage, bool>>( type, handler ) );
	}

	public void OnExit( Func<bool> onExit ) {
		owner.exits.Add( onExit );
	}

	public void OnInterruptableQuery( Func<bool> query ) {
		owner.queries.Add( query );
	}

	public bool Loop() {
		return running == null || running.alive;
	}

	/// <summary>
	/// Ends every proc above the running one (or above the root when called from outside a proc).
	/// </summary>
	public void TerminateSubProc( bool flag = true ) {
		var p = running ?? ( stack.Count > 0 ? stack[0] : null );
		if( p == null ) return;
		var thread = p.thread;
		int i = thread.stack.IndexOf( p );
		if( i >= 0 && i + 1 < thread.stack.Count ) thread.Terminate( thread.stack[i + 1] );
	}

	public void TerminateMyself() {
		running.thread.Terminate( running );
	}

	/// <summary>
	/// Ends the running proc (and those above it), then starts proc in its place.
	/// </summary>
	public void ReplaceMyself( IEnumerable proc ) {
		var thread = running.thread;
		thread.Terminate( running );
		thread.AddProc( proc );
	}

	public void SendMessage( ProcThread target, ProcMessage msg, bool flag = false ) {
		msg.sender = this;
		target.queue.Add( msg );
	}

	public IEnumerable _DoNothing_() {
		yield return initialised;
		while( true ) yield return null;
	}

	/// <summary>
	/// Ends on the first message of the given type, which it consumes.
	/// </summary>
	public IEnumerable _WaitForMessage_( Type type ) {
		On( type, m => { TerminateMyself(); return true; } );
		yield return initialised;
		while( true ) yield return null;
	}

	/// <summary>
	/// Waits the given seconds of Platform.gameTime.
	/// </summary>
	public IEnumerable _Pause_( float seconds ) {
		yield return initialised;
		float start = Platform.gameTime;
		while( Platform.gameTime - start < seconds ) yield return null;
	}
}
