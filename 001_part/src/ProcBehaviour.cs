using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A MonoBehaviour that owns one ProcThread and forwards the proc calls to it. It declares none of
/// Unity's message methods: the subclasses do, and call ProcExec themselves.
/// </summary>
public class ProcBehaviour : MonoBehaviour {
	ProcThread m_procThread = new ProcThread();

	public ProcThread procThread { get { return m_procThread; } }

	protected static object initialised { get { return ProcThread.initialised; } }
	protected static object immediate { get { return ProcThread.immediate; } }

	public bool interruptible { get { return procThread.interruptible; } }

	public void AddProc( IEnumerable proc ) { procThread.AddProc( proc ); }
	public void AddThread( ProcThread thread ) { procThread.AddThread( thread ); }
	public void ProcExec() { procThread.ProcExec(); }
	public void On( Type type, Func<ProcMessage, bool> handler ) { procThread.On( type, handler ); }
	public void OnExit( Func<bool> onExit ) { procThread.OnExit( onExit ); }
	public void OnInterruptableQuery( Func<bool> query ) { procThread.OnInterruptableQuery( query ); }
	public bool Loop() { return procThread.Loop(); }
	public void TerminateSubProc( bool flag = true ) { procThread.TerminateSubProc( flag ); }
	public void TerminateMyself() { procThread.TerminateMyself(); }
	public void ReplaceMyself( IEnumerable proc ) { procThread.ReplaceMyself( proc ); }
	public void SendMessage( ProcThread target, ProcMessage msg ) { procThread.SendMessage( target, msg ); }
	public IEnumerable _DoNothing_() { return procThread._DoNothing_(); }
	public IEnumerable _WaitForMessage_( Type type ) { return procThread._WaitForMessage_( type ); }
	public IEnumerable _Pause_( float seconds ) { return procThread._Pause_( seconds ); }
}
