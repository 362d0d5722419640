/*
 * Four I/O ports derived from Bus, each mapping byte addresses to actions on a child speech
 * program, thread-pool timers, the console screen or the console keyboard. Callers use the Write,
 * Read, Start and Stop overrides. Events go to IoQueue or TimerQueue instead of being returned.
 * Start returns an id built with Event.Pack from the port id, the address and a random number, and
 * that id is the handle Stop later expects. Bad addresses or values usually throw an Exception
 * with the message "PortError", but SpeechPort ignores unknown write addresses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using libEmal.Messaging;
using libEmal;

// speech port
namespace Emal.Ports {
  /// <summary>
  /// Text written at address 0 or 1 is piped to an external speech program. Address 2 changes the
  /// voice. Any read reports whether the last asynchronous speech thread is still alive.
  /// </summary>
  public class SpeechPort : Bus {
    /// <summary>
    /// Launched once per Speak call, with the quoted voice and the speech id as its arguments.
    /// </summary>
    readonly string emalspeakCommand;
    string voice;
    /// <summary>
    /// Thread of the most recent asynchronous Speak. IsPlaying looks only at this thread.
    /// </summary>
    Thread exec;

    public SpeechPort() {
      portCategory = PortCategory.Io;
      portDescription = "a work in progress synthetizer port";
      portVersion = "0.0.0";

      voice = "default";
      emalspeakCommand = "/opt/emal/bin/emalspeak";

      // This overwrites the "default" assigned above, so the voice in effect after construction is
      // "italian".
      SelectVoice("italian");
    }

    /// <summary>
    /// Addresses other than 0, 1 and 2 fall through the switch and do nothing. The sync case blocks
    /// until the speech program exits.
    /// </summary>
    public override void Write(byte address, string value) {
      switch (address) {
        case 2: SelectVoice(value); break;
        case 0: Speak(value, true); break; // sync
        case 1: Speak(value, false); break; // async
      }
    }

    /// <summary>
    /// The address is ignored: every read returns 1 while the tracked thread is alive and 0
    /// otherwise.
    /// </summary>
    public override void Read(byte address, out long value) { value = IsPlaying() ? 1 : 0; }

    public void SelectVoice(string voice) {
      this.voice = voice;
      // Dropping the thread reference makes IsPlaying return false after a voice change, even if
      // earlier speech is still running.
      exec = null;
    }

    public bool IsPlaying() {
      if (exec != null && exec.IsAlive)
        return true;
      return false;
    }

    /// <summary>
    /// Wraps the argument in double quotes for Windows-style argument parsing. Backslashes before a
    /// quote are doubled and the quote is escaped. Trailing backslashes are doubled so they cannot
    /// escape the closing quote. Example: a\"b becomes "a\\\"b". Null or empty input is returned
    /// unchanged, so no quoted voice argument is produced.
    /// </summary>
    static string QuoteArgument(string argument) {
      if (string.IsNullOrEmpty(argument))
        return argument;
      string escaped = Regex.Replace(argument, @"(\\*)""", @"$1$1\""");
      escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
      return "\"" + escaped + "\"";
    }

    /// <summary>
    /// Null Data marks the end of the output stream and is skipped. Every other line, whatever its
    /// text, queues an event packed from the port id, address 0 and the value 666.
    /// </summary>
    void BackgroundSpeakerOutputDataReceived(object sender, DataReceivedEventArgs e) {
      if (e.Data == null)
        return;
      IoQueue.Add(new Event(Event.Pack(portId, 0, 666)));
    }

    /// <summary>
    /// Runs the speech program to completion on the calling thread. The text goes in as one stdin
    /// line, and stdout lines are handled asynchronously until the process exits.
    /// </summary>
    void BackgroundSpeaker(string wkVoice, string wkValue, long speechId) {
      using (Process p = new Process()) {
        p.StartInfo.FileName = emalspeakCommand;
        p.StartInfo.Arguments = QuoteArgument(wkVoice) + " " + speechId;
        p.StartInfo.UseShellExecute = false;
        p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
        p.StartInfo.CreateNoWindow = true;
        p.StartInfo.RedirectStandardInput = true;
        p.StartInfo.RedirectStandardOutput = true;
        p.OutputDataReceived += BackgroundSpeakerOutputDataReceived;
        p.Start();

        StreamWriter inputWriter = p.StandardInput;
        inputWriter.WriteLine(wkValue);
        // Closing stdin gives the program end of input after the single line.
        inputWriter.Close();

        p.BeginOutputReadLine();
        // Blocks until the program exits. The using block then disposes the Process.
        p.WaitForExit();
      }
    }

    long Speak(string value, bool isSync) {
      // A random id is passed to the program. Write discards the returned value.
      long speechId = LongRandom();

      // In the sync case, start failures propagate to the caller of Write.
      if (isSync)
        BackgroundSpeaker(voice, value, speechId);
      else {
        // The lambda reads the voice field when the thread runs, not when Speak is called, so a
        // SelectVoice issued during the 100 ms pause can change the voice used.
        // A voice program that is missing or fails to start is reported here, as this thread has
        // no caller to throw to.
        exec = new Thread(() => {
          try { BackgroundSpeaker(voice, value, speechId); }
          catch (Exception e) { Console.Error.WriteLine("error: " + e.Message); }
        });
        exec.Start();
        // Speak returns about 100 ms after starting the thread, while speech may still be running.
        Thread.Sleep(100);
      }

      return speechId;
    }
  }
}

// timer port
namespace Emal.Ports {
  /// <summary>
  /// Start(0) creates a periodic timer keyed by its packed id, and each tick adds that timer's
  /// Event to TimerQueue. Write addresses 1 to 3 change, pause or restart a timer by id. Stop
  /// disposes the timer and forgets it.
  /// </summary>
  public class TimerPort : Bus {
    /// <summary>
    /// Wraps a System.Threading.Timer whose callback carries the Event built in Start.
    /// </summary>
    class EmalTimer {
      readonly Timer timer;
      long interval;
      bool isPaused;

      /// <summary>
      /// Runs on a thread-pool thread. The interval, cast to int, is passed as TryAdd's second
      /// argument. The unchecked cast wraps intervals above int.MaxValue.
      /// </summary>
      void Tick(object emalEvent) { TimerQueue.TryAdd((Event)emalEvent, (int)interval); }

      public EmalTimer(long interval, Event emalEvent) {
        // A due time of 0 fires the first tick at once, then every interval milliseconds.
        timer = new Timer(Tick, emalEvent, 0, interval);
        this.interval = interval;
        this.isPaused = false;
      }

      public void Pause() {
        isPaused = true;
        // -1 for both arguments disables the timer without disposing it.
        timer.Change(-1, -1);
      }

      public bool IsPaused() { return isPaused; }

      /// <summary>
      /// Resumes with an immediate tick, then ticks at the stored interval.
      /// </summary>
      public void Restart() { timer.Change(0, interval); }

      public void Change(long interval) {
        this.interval = interval;
        // Applying a new period also ticks immediately.
        timer.Change(0, interval);
      }

      public void Stop() {
        timer.Change(-1, -1);
        // After disposal this instance cannot be restarted, so the port removes it from the
        // dictionary.
        timer.Dispose();
      }
    }

    /// <summary>
    /// Interval in milliseconds, 1000 by default. It applies only to timers started or changed
    /// after it is set.
    /// </summary>
    long currentInterval;
    readonly Dictionary<long, EmalTimer> timers;

    public TimerPort() {
      portCategory = PortCategory.SchedulingTimer;
      portDescription = "console_timer";
      portVersion = "0.0.100";

      currentInterval = 1000;
      timers = new Dictionary<long, EmalTimer>();
    }

    /// <summary>
    /// At address 0 the value is an interval. At addresses 1 to 3 it is a timer id from Start.
    /// Example: Write(0, 250) then Write(1, id) makes that timer tick now and every 250 ms after.
    /// </summary>
    public override void Write(byte address, long value) {
      switch (address) {
        case 0: {
            currentInterval = value;
            break;
          }
        case 1: {
            if (!timers.ContainsKey(value))
              throw new Exception("PortError");

            timers[value].Change(currentInterval);
            break;
          }
        case 2: {
            if (!timers.ContainsKey(value))
              throw new Exception("PortError");

            timers[value].Pause();
            break;
          }
        case 3: {
            if (!timers.ContainsKey(value))
              throw new Exception("PortError");

            timers[value].Restart();
            break;
          }
        default: throw new Exception("PortError");
      }
    }

    public override void Read(byte address, out long value) {
      switch (address) {
        case 0: value = currentInterval; break;
        // Only addresses 0 and 4 are readable. Address 4 yields the value from
        // ToUnixTimeMilliseconds.
        case 4: value = ToUnixTimeMilliseconds(); break;
        default: throw new Exception("PortError");
      }
    }

    /// <summary>
    /// The Event created here is the same object every tick enqueues, so consumers match ticks to
    /// this timer by the returned id. Dictionary.Add throws if a random id repeats.
    /// </summary>
    public override long Start(byte address) {
      if (address != 0)
        throw new Exception("PortError");

      long id = Event.Pack(portId, address, LongRandom());
      Event emalEvent = new Event(id);

      timers.Add(id, new EmalTimer(currentInterval, emalEvent));

      return id;
    }

    public override void Stop(byte address, long eventId) {
      if (address != 0)
        throw new Exception("PortError");
      if (!timers.ContainsKey(eventId))
        throw new Exception("PortError");

      // The timer is disabled and disposed before its entry is removed, so no further ticks are
      // queued after Stop.
      timers[eventId].Stop();
      timers[eventId] = null;
      timers.Remove(eventId);
    }
  }
}

// screen port
namespace Emal.Ports {
  /// <summary>
  /// Long writes drive clearing, cursor, colours and save/restore. Most of those addresses accept
  /// only the value 1 as a trigger. String writes print text or set the title. Byte writes go
  /// straight to stdout. Event writes echo keys, place the cursor or draw one character.
  /// </summary>
  public class ScreenPort : Bus {
    int savedCursorLeft, savedCursorTop;
    bool savedCursorVisibility;
    ConsoleColor savedBackgroundColor, savedForegroundColor;

    void RestoreCursorVisibility() { Console.CursorVisible = savedCursorVisibility; }

    /// <summary>
    /// The Save methods and the matching Write addresses fill the saved fields, and the Restore
    /// methods apply them.
    /// </summary>
    void SaveCursorVisibility() { savedCursorVisibility = Console.CursorVisible; }

    void RestoreCursorPosition() {
      Console.CursorTop = savedCursorTop;
      Console.CursorLeft = savedCursorLeft;
    }

    void SaveCursorPosition() {
      savedCursorTop = Console.CursorTop;
      savedCursorLeft = Console.CursorLeft;
    }

    void RestoreColors() {
      Console.BackgroundColor = savedBackgroundColor;
      Console.ForegroundColor = savedForegroundColor;
    }

    void SaveColors() {
      savedBackgroundColor = Console.BackgroundColor;
      savedForegroundColor = Console.ForegroundColor;
    }

    /// <summary>
    /// KeyPress holds a ConsoleKey value as set by KeyboardPort, so 8 is Backspace and 13 is Enter.
    /// Backspace steps back, overwrites with a space and steps back again. It does nothing at
    /// column 0.
    /// </summary>
    void Echo(Event emalEvent) {
      if (emalEvent.KeyPress == 8) {
        if (Console.CursorLeft > 0) {
          Console.SetCursorPosition(Console.CursorLeft - 1, Console.CursorTop);
          Console.Write(" ");
          Console.SetCursorPosition(Console.CursorLeft - 1, Console.CursorTop);
        }
      } else if (emalEvent.KeyPress == 13)
        Console.Write(Environment.NewLine);
      else
        Console.Write(emalEvent.KeyChar);
    }

    public ScreenPort() {
      portCategory = PortCategory.ConsoleScreen;
      portDescription = "console_screen";
      portVersion = "0.0.100";

      // Reading these console properties can throw, for example when output is redirected. The
      // failure is swallowed so the port still constructs, leaving the saved fields at their
      // defaults.
      try {
        SaveCursorVisibility();
        SaveCursorPosition();
        SaveColors();
      } catch (Exception) {
      }
    }

    /// <summary>
    /// Colour addresses 20 and 21 accept 0 to 15, the ConsoleColor range. Address 17 shows the
    /// cursor only for 1. Addresses 11 and 12 set the position without range checks.
    /// </summary>
    public override void Write(byte address, long value) {
      switch (address) {
        case 2: {
            if (value != 1)
              throw new Exception("PortError");

            Console.Clear();
            break;
          }
        case 6: {
            if (value != 1)
              throw new Exception("PortError");

            SaveCursorVisibility();
            break;
          }
        case 7: {
            if (value != 1)
              throw new Exception("PortError");

            RestoreCursorVisibility();
            break;
          }
        case 8: {
            if (value != 1)
              throw new Exception("PortError");

            SaveCursorPosition();
            break;
          }
        case 9: {
            if (value != 1)
              throw new Exception("PortError");

            RestoreCursorPosition();
            break;
          }
        case 18: {
            if (value != 1)
              throw new Exception("PortError");

            SaveColors();
            break;
          }
        case 19: {
            if (value != 1)
              throw new Exception("PortError");

            RestoreColors();
            break;
          }
        case 21: {
            if (value < 0 || value > 15)
              throw new Exception("PortError");

            Console.BackgroundColor = (ConsoleColor)value;
            break;
          }
        case 20: {
            if (value < 0 || value > 15)
              throw new Exception("PortError");

            Console.ForegroundColor = (ConsoleColor)value;
            break;
          }
        case 14: {
            if (value != 1)
              throw new Exception("PortError");

            // Steps 13 to 16 move by one cell and do nothing at the window edge instead of
            // failing.
            if (Console.CursorTop < Console.WindowHeight - 1)
              Console.CursorTop++;
            break;
          }
        case 13: {
            if (value != 1)
              throw new Exception("PortError");

            if (Console.CursorTop > 0)
              Console.CursorTop--;
            break;
          }
        case 16: {
            if (value != 1)
              throw new Exception("PortError");

            if (Console.CursorLeft < Console.WindowWidth - 1)
              Console.CursorLeft++;
            break;
          }
        case 15: {
            if (value != 1)
              throw new Exception("PortError");

            if (Console.CursorLeft > 0)
              Console.CursorLeft--;
            break;
          }
        case 0: {
            // The cast keeps the low 16 bits, so 65 prints 'A'.
            Console.Write((char)value);
            break;
          }
        case 17: {
            Console.CursorVisible = value == 1;
            break;
          }
        case 11: {
            Console.CursorLeft = (int)value;
            break;
          }
        case 12: {
            Console.CursorTop = (int)value;
            break;
          }
        default: throw new Exception("PortError");
      }
    }

    /// <summary>
    /// A null string throws "PortError" at both addresses instead of being printed or set as an
    /// empty title.
    /// </summary>
    public override void Write(byte address, string value) {
      switch (address) {
        case 0: {
            if (value == null)
              throw new Exception("PortError");

            Console.Write(value);
            break;
          }
        case 22: {
            if (value == null)
              throw new Exception("PortError");

            Console.Title = value;
            break;
          }
        default: throw new Exception("PortError");
      }
    }

    public override void Write(byte address, byte[] value) {
      if (address != 0)
        throw new Exception("PortError");

      // Raw bytes bypass the Console text encoding. The stdout stream is opened and disposed on
      // every call.
      using (Stream stdout = Console.OpenStandardOutput())
        stdout.Write(value, 0, value.Length);
    }

    public override void Write(byte address, Event value) {
      switch (address) {
        case 3: {
            Echo(value);
            break;
          }
        case 10: {
            Console.SetCursorPosition(value.X, value.Y);
            break;
          }
        case 1: { //write key at x,y position
            try {
              // This MoveBufferArea overload fills the source cell it vacates with the given
              // character and colours, which is how the character is drawn. Where the call throws,
              // such as on platforms that do not support it, the fallback below writes the
              // character directly.
              Console.MoveBufferArea(value.X, value.Y, 1, 1, Console.WindowWidth, Console.WindowHeight - 1, value.KeyChar, (ConsoleColor)value.ForegroundColor, (ConsoleColor)value.BackgroundColor);
            } catch (Exception) {
              // The cursor and colours are saved first and restored after the write, so drawing
              // leaves the caller's console state unchanged.
              int left = Console.CursorLeft;
              int top = Console.CursorTop;
              ConsoleColor background = Console.BackgroundColor;
              ConsoleColor foreground = Console.ForegroundColor;

              Console.CursorLeft = value.X;
              Console.CursorTop = value.Y;
              Console.BackgroundColor = (ConsoleColor)value.BackgroundColor;
              Console.ForegroundColor = (ConsoleColor)value.ForegroundColor;
              Console.Write(value.KeyChar);
              Console.CursorLeft = left;
              Console.CursorTop = top;
              Console.BackgroundColor = background;
              Console.ForegroundColor = foreground;
            }
            break;
          }
        default: throw new Exception("PortError");
      }
    }

    public override void Read(byte address, out string value) {
      switch (address) {
        case 22: {
            value = Console.Title;
            break;
          }
        default:
          // Any address other than 22 defers to the Bus implementation.
          base.Read(address, out value);
          break;
      }
    }

    public override void Read(byte address, out long value) {
      switch (address) {
        case 17: value = Convert.ToInt64(Console.CursorVisible ? 1 : 0, Value.NumberFormat); break;
        // Converting an enum gives its underlying number, so colours read back as 0 to 15,
        // matching Write addresses 20 and 21.
        case 21: value = Convert.ToInt64(Console.BackgroundColor, Value.NumberFormat); break;
        case 20: value = Convert.ToInt64(Console.ForegroundColor, Value.NumberFormat); break;
        case 11: value = Convert.ToInt64(Console.CursorLeft, Value.NumberFormat); break;
        case 12: value = Convert.ToInt64(Console.CursorTop, Value.NumberFormat); break;
        case 4: value = Convert.ToInt64(Console.WindowWidth, Value.NumberFormat); break;
        case 5: value = Convert.ToInt64(Console.WindowHeight, Value.NumberFormat); break;
        default: throw new Exception("PortError");
      }
    }
  }
}

// keyboard port
namespace Emal.Ports {
  /// <summary>
  /// Read(0) blocks for one key. Start(0) runs a thread that reads keys forever and queues them,
  /// and Start(4) intercepts Ctrl+C. Stop only raises a flag that suppresses queuing. A later Start
  /// clears the flag and returns the original id.
  /// </summary>
  public class KeyboardPort : Bus {
    /// <summary>
    /// KeyPress gets the ConsoleKey number, and KeyCode and KeyChar both get the typed character.
    /// Example: Shift+a gives KeyShift true, KeyPress 65 and KeyChar 'A'.
    /// </summary>
    void FillEvent(Event emalEvent, ConsoleKeyInfo keyInfo) {
      emalEvent.KeyControl = keyInfo.Modifiers.HasFlag(ConsoleModifiers.Control);
      emalEvent.KeyAlt = keyInfo.Modifiers.HasFlag(ConsoleModifiers.Alt);
      emalEvent.KeyShift = keyInfo.Modifiers.HasFlag(ConsoleModifiers.Shift);
      emalEvent.KeyPress = (ushort)keyInfo.Key;
      emalEvent.KeyCode = keyInfo.KeyChar;
      emalEvent.KeyChar = keyInfo.KeyChar;
    }

    Thread worker;
    long workerId;
    /// <summary>
    /// While set, keys are still read but discarded.
    /// </summary>
    readonly ManualResetEvent workerStopper;
    ConsoleCancelEventHandler cancel;
    long cancelId;
    /// <summary>
    /// While set, Ctrl+C is not intercepted.
    /// </summary>
    readonly ManualResetEvent cancelStopper;

    /// <summary>
    /// The loop never ends, and keys are consumed even while stopped. IsBackground in Start keeps
    /// this thread from holding the process open.
    /// </summary>
    void BackgroundWorker(Event emalEvent) {
      while (true) {
        ConsoleKeyInfo keyInfo = Console.ReadKey(true);

        // WaitOne(0) tests the flag without blocking.
        if (workerStopper.WaitOne(0)) continue;

        // Each key is queued in an Event of its own, with the id that Start returned.
        Event keyEvent = new Event(emalEvent.Id);
        FillEvent(keyEvent, keyInfo);
        IoQueue.Add(keyEvent);
      }
    }

    public KeyboardPort() {
      portCategory = PortCategory.ConsoleKeyboard;
      portDescription = "console_keyboard";
      portVersion = "0.0.100";

      worker = null;
      workerId = -1;
      workerStopper = new ManualResetEvent(false);
      cancel = null;
      cancelId = -1;
      cancelStopper = new ManualResetEvent(false);
    }

    public override void Read(byte address, Event emalEvent) {
      switch (address) {
        case 0: {
            // The caller's Event receives an id packed from the port id, address 0 and 0 before
            // the blocking read.
            emalEvent.Bless(Event.Pack(portId, address, 0));

            ConsoleKeyInfo keyInfo = Console.ReadKey(true);

            FillEvent(emalEvent, keyInfo);
            break;
          }
        default: throw new Exception("PortError");
      }
    }

    public override void Read(byte address, out long value) {
      switch (address) {
        case 2: value = (Console.CapsLock) ? 1 : 0; break;
        case 3: value = (Console.NumberLock) ? 1 : 0; break;
        default: throw new Exception("PortError");
      }
    }

    public override long Start(byte address) {
      // An id is computed on every call, but it is kept only on the first Start for each address.
      long id = Event.Pack(portId, address, LongRandom());
      Event emalEvent = new Event(id);

      switch (address) {
        case 0: { //key press/release
            if (workerId == -1) {
              worker = new Thread(() => BackgroundWorker(emalEvent));
              worker.IsBackground = true;
              worker.Start();

              workerId = id;
              return id;
            } else {
              workerStopper.Reset();
              return workerId;
            }
          }
        case 4: { //ctrl-c catcher
            if (cancelId == -1) {
              cancel = (object sender, ConsoleCancelEventArgs e) => {
                // While stopped, e.Cancel stays false, so Ctrl+C keeps its default effect of
                // ending the process.
                if (cancelStopper.WaitOne(0)) return;

                e.Cancel = true;
                // The same Event instance, carrying the first Start id, is queued for every
                // Ctrl+C.
                IoQueue.Add(emalEvent);
              };
              Console.CancelKeyPress += cancel;

              cancelId = id;
              return id;
            } else {
              cancelStopper.Reset();
              return cancelId;
            }
          }
        default: throw new Exception("PortError");
      }
    }

    /// <summary>
    /// Only the id returned by Start is accepted, and anything else throws. The thread and the
    /// handler stay installed.
    /// </summary>
    public override void Stop(byte address, long eventId) {
      switch (address) {
        case 0: { //key press/release
            if (workerId != -1 && workerId == eventId)
              workerStopper.Set();
            else
              throw new Exception("PortError");
            break;
          }
        case 4: { //ctrl-c catcher
            if (cancelId != -1 && cancelId == eventId)
              cancelStopper.Set();
            else
              throw new Exception("PortError");
            break;
          }
        default: throw new Exception("PortError");
      }
    }
  }
}
