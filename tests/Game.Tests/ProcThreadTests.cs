/*
 * Exercises ProcThread, which keeps a stack of iterator procs stepped by ProcExec, with a log
 * recording each proc's setup, body, end and exit in order. Proc yields a barrier after its setup,
 * then optionally a child iterator that runs on top of it, then one body step per ProcExec.
 * Handles registers a Ping handler and idles, so tests can stack handlers and see which of them
 * consume a message.
 */
using System.Collections;
using System.Collections.Generic;
using Xunit;

public class ProcThreadTests
{
	class Ping : ProcMessage { }
	class Pong : ProcMessage { }

	/// <summary>
	/// xunit creates a new class instance for each test, so every test starts with an empty log and
	/// a new thread.
	/// </summary>
	readonly List<string> log = new List<string>();
	readonly ProcThread t = new ProcThread();

	IEnumerable Proc(string name, object barrier, IEnumerable child = null, int steps = 1)
	{
		// The exit handler is registered during setup, so it runs both when the proc ends and when
		// it is terminated.
		t.OnExit(() => { log.Add(name + ".exit"); return true; });
		log.Add(name + ".setup");
		yield return barrier;
		if (child != null) yield return child;
		for (int i = 0; i < steps; i++) { log.Add(name + ".body"); yield return null; }
		log.Add(name + ".end");
	}

	IEnumerable Handles(string name, bool consume)
	{
		t.On(typeof(Ping), m => { log.Add(name + ".ping from " + (m.sender == t ? "self" : "other")); return consume; });
		yield return ProcThread.initialised;
		yield return t._DoNothing_();
	}

	[Fact]
	public void SetupRunsAtOnceAndTheBodyAfterTheBarrier()
	{
		// With the initialised barrier, AddProc runs the setup at once and the body waits for
		// ProcExec; with immediate, the body also runs inside AddProc.
		t.AddProc(Proc("a", ProcThread.initialised));
		Assert.Equal(new[] { "a.setup" }, log);
		t.ProcExec();
		Assert.Equal(new[] { "a.setup", "a.body" }, log);

		log.Clear();
		new ProcThread().AddProc(Proc("b", ProcThread.immediate));
		Assert.Equal(new[] { "b.setup", "b.body" }, log);
	}

	[Fact]
	public void AChildRunsOnTopAndItsParentResumesWhenItEnds()
	{
		t.AddProc(Proc("parent", ProcThread.initialised, Proc("child", ProcThread.initialised)));
		// Four steps: the child's body, the child's end and exit, the parent's body, then the
		// parent's end and exit.
		for (int i = 0; i < 4; i++) t.ProcExec();
		Assert.Equal(new[] { "parent.setup", "child.setup", "child.body", "child.end", "child.exit", "parent.body", "parent.end", "parent.exit" }, log);
	}

	[Fact]
	public void MessagesAreQueuedAndGoInnermostFirstUntilOneConsumesThem()
	{
		t.AddProc(Handles("outer", true));
		t.AddProc(Handles("inner", false));
		// Messages are queued until ProcExec. Pong has no handler; Ping goes to inner first, which
		// does not consume it, and then to outer.
		t.SendMessage(t, new Ping());
		t.SendMessage(t, new Pong());
		Assert.Empty(log);
		t.ProcExec();
		Assert.Equal(new[] { "inner.ping from self", "outer.ping from self" }, log);

		var inner = new ProcThread();
		log.Clear();
		inner.AddProc(Handles("consumer", true));
		inner.AddProc(Handles("top", true));
		// The sender is a different thread, and the topmost handler consumes the message, so the
		// one below never sees it.
		new ProcThread().SendMessage(inner, new Ping());
		inner.ProcExec();
		Assert.Equal(new[] { "top.ping from other" }, log);
	}

	[Fact]
	public void TerminateSubProcInAHandlerEndsTheProcsAboveItsOwnerInnermostFirst()
	{
		IEnumerable Base()
		{
			// Terminating the sub-procs ends everything above base, innermost first, before the
			// new proc is pushed.
			t.On(typeof(Ping), m => { t.TerminateSubProc(true); t.AddProc(Proc("new", ProcThread.initialised)); return true; });
			yield return ProcThread.initialised;
			while (t.Loop()) { yield return Proc("run", ProcThread.initialised, Proc("leaf", ProcThread.initialised, null, 100)); log.Add("base.again"); }
		}
		t.AddProc(Base());
		t.ProcExec();
		t.ProcExec();
		log.Clear();
		t.SendMessage(t, new Ping());
		t.ProcExec();
		Assert.Equal(new[] { "leaf.exit", "run.exit", "new.setup" }, log);
		t.ProcExec();
		t.ProcExec();
		// When new ends, base's loop continues and pushes a fresh run.
		Assert.Equal(new[] { "leaf.exit", "run.exit", "new.setup", "new.body", "new.end", "new.exit", "base.again", "run.setup" }, log);
	}

	[Fact]
	public void ReplaceMyselfRunsTheOldExitBeforeTheNewSetupAndLoopEnds()
	{
		bool loopAfterReplace = true;
		IEnumerable Old()
		{
			t.OnExit(() => { log.Add("old.exit"); return true; });
			yield return ProcThread.initialised;
			// The old exit runs before the new setup, Loop then returns false, and the old proc
			// never resumes.
			t.ReplaceMyself(Proc("new", ProcThread.initialised));
			loopAfterReplace = t.Loop();
			yield return null;
			log.Add("old.resumed");
		}
		t.AddProc(Old());
		t.ProcExec();
		t.ProcExec();
		Assert.False(loopAfterReplace);
		Assert.Equal(new[] { "old.exit", "new.setup", "new.body" }, log);
	}

	[Fact]
	public void InterruptibleAsksEveryActiveProcAndWaitForMessageConsumesItsMessage()
	{
		bool allow = false;
		IEnumerable Guarded()
		{
			t.OnInterruptableQuery(() => allow);
			yield return ProcThread.initialised;
			yield return t._WaitForMessage_(typeof(Ping));
			log.Add("got ping");
			yield return t._DoNothing_();
		}
		t.AddProc(Handles("base", true));
		t.AddProc(Guarded());
		// interruptible is false while any active proc's query returns false.
		Assert.False(t.interruptible);
		allow = true;
		Assert.True(t.interruptible);

		// The first step brings Guarded to its wait; the Ping is consumed by the wait, so base's
		// handler logs nothing.
		t.ProcExec();
		t.SendMessage(t, new Ping());
		t.ProcExec();
		Assert.Equal(new[] { "got ping" }, log);
	}

	[Fact]
	public void AThreadStepsWithItsOwnerAndEndsWithTheProcThatAddedIt()
	{
		var sub = new ProcThread();
		IEnumerable Owner()
		{
			// sub is stepped along with t and ends with Owner: Owner's one step gives sub two
			// bodies, then sub exits.
			t.AddThread(sub);
			yield return ProcThread.initialised;
			yield return null;
		}
		t.AddProc(Handles("base", true));
		t.AddProc(Owner());
		sub.AddProc(Proc("sub", ProcThread.initialised, null, 100));
		t.ProcExec();
		t.ProcExec();
		t.ProcExec();
		Assert.Equal(new[] { "sub.setup", "sub.body", "sub.body", "sub.exit" }, log);
	}
}
