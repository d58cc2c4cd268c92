/*
 * Tracks one asynchronous request through completion, cancellation or error. Done throws if the
 * request is already done, and Cancel and Failed both go through it, so a request can finish only
 * once. Reject records an error without marking the request done. The generic subclass adds a
 * result value, set by Done(obj) and reset to default on cancel or error.
 */
using System;
using UnityEngine;

public class AsyncRequestBase<ErrorType> : ProcMessage {
    // ctor
    public AsyncRequestBase () {
        done = false;
        hasError = false;
    }

    // props
    public bool done { get; protected set; }
    public bool canceled { get; protected set; }
    public bool hasError { get; protected set; }
    /// <summary>
    /// False once done is set or any error is recorded, including a Reject that leaves done false.
    /// </summary>
    public bool pending { get { return !done && !hasError; } }
    public ErrorType error { get; protected set; }

    public virtual void Done () {
        if (done) {
            throw new InvalidOperationException ("AsyncRequest was already done ! Check your flow of execution.");
        }
        done = true;
    }
    
    public virtual void Cancel () {
        // Done runs first, so cancelling a finished request throws before canceled is set.
        Done ();
        canceled = true;
    }
    
    public virtual void Failed (ErrorType err) {
        Done ();
        Error (err);
    }
    
    public virtual void Reject (ErrorType err) {
        // Checks done itself instead of calling Done, so a rejected request keeps done false and
        // can still be completed or failed later.
        if (done) {
            throw new InvalidOperationException ("Rejected an AsyncRequest that was done ! Check your flow of execution.");
        }
        Error (err);
    }

    protected virtual void Error (ErrorType err) {
        hasError = true;
        error = err;
    }
}
public class AsyncRequest<ValueType, ErrorType> : AsyncRequestBase<ErrorType>  {
    // ctor
    public AsyncRequest () {
        value = default(ValueType);
    }
    
    public AsyncRequest (ValueType obj) {
        value = obj;
    }
    
    // props
    public ValueType value { get; private set; }
    
    // membr
    public void Done (ValueType obj) {
        // Runs the done check first, so a second completion throws before value is overwritten.
        Done ();
        value = obj;
    }

    // overrides
    public override void Cancel () {
        base.Cancel();
        value = default(ValueType);
    }

    protected override void Error (ErrorType err) {
        base.Error ( err );
        value = default(ValueType);
    }
}
