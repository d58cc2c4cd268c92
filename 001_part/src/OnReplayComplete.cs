public delegate void OnReplayComplete();
