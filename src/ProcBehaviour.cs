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

	public void AddProc( IEnumerable proc ) { procThread.AddProc( proc ); }
	public void ProcExec() { procThread.ProcExec(); }
	public void On( Type type, Func<ProcMessage, bool> handler ) { procThread.On( type, handler ); }
	public void OnExit( Func<bool> onExit ) { procThread.OnExit( onExit ); }
	public bool Loop() { return procThread.Loop(); }
	public void TerminateSubProc( bool flag = true ) { procThread.TerminateSubProc( flag ); }
	public void SendMessage( ProcThread target, ProcMessage msg ) { procThread.SendMessage( target, msg ); }
	public IEnumerable _DoNothing_() { return procThread._DoNothing_(); }
}
