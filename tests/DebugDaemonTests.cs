/*
 * Runs a single DebugDaemonPlugin for the whole class and talks to it as a desktop tool would,
 * over loopback TCP port 8891, one newline-ended line per message. The fixture first starts a
 * plugin with ANDROID_ADB_ENABLED set to "0" and records its state. It then starts the real plugin
 * on a fresh save and registers a text, a button and a toggle in category "Test". Ids on the wire
 * are "category$name". Replies are SENDELEMENTS, INVOKEACTIONSUCCESS or INVOKEACTIONFAILURE,
 * TESTRESULT and TESTSTATUS. Every test shares the fixture, so elements a test registers stay
 * registered for the tests after it.
 */
#define DEBUGDAEMON
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// DEBUGDAEMON is defined as the game's build defines it, so the [Conditional] registrations are kept here.
// One plugin for the class: SA_Singleton blocks Instance for the rest of the run once one is destroyed.
// The USB-debugging-off plugin runs first and is dropped by the engine reset (it opened nothing).
public sealed class DebugDaemonFixture : IDisposable
{
	/// <summary>
	/// The second plugin, the one every Client connects to.
	/// </summary>
	public DebugDaemonPlugin Plugin;
	/// <summary>
	/// Flag backs the toggle, which reads and writes it through closures. Got holds the argument
	/// array of the last Test$ok invocation.
	/// </summary>
	public bool OffActive, OffUsb, Flag;
	public string[] Got;
	/// <summary>
	/// A snapshot of World.Log once start-up has run, checked by the first test.
	/// </summary>
	public string StartLog;

	public DebugDaemonFixture()
	{
		World.FreshSave();
		// The variable is set only around the first plugin's start and is cleared again before the
		// second plugin is made.
		Environment.SetEnvironmentVariable("ANDROID_ADB_ENABLED", "0");
		DebugDaemonPlugin off = World.Object("DebugDaemonPlugin", typeof(DebugDaemonPlugin)).GetComponent<DebugDaemonPlugin>();
		// Two frames let the plugin act on the variable before its active flag and
		// UsbDebuggingEnabled are read.
		Engine.RunFrames(2);
		OffActive = off.gameObject.activeSelf;
		OffUsb = off.UsbDebuggingEnabled;
		Environment.SetEnvironmentVariable("ANDROID_ADB_ENABLED", null);

		string dir = World.FreshSave();
		Plugin = World.Object("DebugDaemonPlugin", typeof(DebugDaemonPlugin)).GetComponent<DebugDaemonPlugin>();
		// Points the file the plugin writes into the fresh save directory.
		Plugin.IpFileName = Path.Combine(dir, "_debug_daemon.ip");
		// The values 1 and "x" reach the client as the strings "1" and "x".
		DebugDaemonAPI.Text("Test", "score", 1, "x");
		// The pairs after the callback ("count", "1") become one ArgDescriptions entry with Name
		// and DefaultValue.
		DebugDaemonAPI.Button("Test", "ok", a => Got = a, "count", "1");
		DebugDaemonAPI.Toggle("Test", "flag", () => Flag, v => Flag = v);
		// Past the fixed buffer: the sync with no TCP client goes out through the transport.
		DebugDaemonAPI.Text("Test", "long", new string('x', 20000));
		// Engine time for the plugin to log "Listening on port 8891" and "Connection success!".
		Engine.RunSeconds(2.5f);
		StartLog = World.Log.ToString();
	}

	public TcpListener Listener
	{
		// Reads the private tcpListener field by reflection. If that field is renamed, GetField
		// yields null and the GetValue call throws.
		get { return (TcpListener)typeof(DebugDaemonPlugin).GetField("tcpListener", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Plugin); }
	}

	public void Dispose()
	{
		// Destroys the only plugin of the class once every test has run.
		UnityEngine.Object.DestroyImmediate(Plugin.gameObject);
	}
}

public class DebugDaemonTests : IClassFixture<DebugDaemonFixture>
{
	readonly DebugDaemonFixture fx;
	public DebugDaemonTests(DebugDaemonFixture fx) { this.fx = fx; }

	static string Invoke(string id, params string[] args)
	{
		// For example, Invoke("Test$ok", "5") gives "INVOKEACTION:" followed by the JSON of the
		// params holding that id and the array ["5"].
		return "INVOKEACTION:" + JsonConvert.SerializeObject(new DebugDaemonInvokeActionParams(id, args));
	}

	static JObject Elements(string line)
	{
		// The line must begin with "SENDELEMENTS:". The rest is one JSON object keyed by element
		// id, such as "Test$score".
		return JObject.Parse(line.Substring("SENDELEMENTS:".Length));
	}

	// A desktop tool on this machine: lines in and out, the player loop run while it waits (10 s at most).
	sealed class Client : IDisposable
	{
		readonly TcpClient tcp = new TcpClient();
		/// <summary>
		/// Text read from the socket that has not yet been split into lines. A partial line waits
		/// here until its newline arrives.
		/// </summary>
		string buffer = "";

		/// <summary>
		/// Connects at construction, so the fixture's listener must already be up.
		/// </summary>
		public Client() { tcp.Connect(IPAddress.Loopback, 8891); }

		public void Send(string line)
		{
			byte[] b = Encoding.UTF8.GetBytes(line + "\n");
			tcp.GetStream().Write(b, 0, b.Length);
		}

		/// <summary>
		/// Lines without the prefix are dropped. Waiting for "INVOKEACTION" therefore skips any
		/// SENDELEMENTS sent first and matches both the success and the failure replies.
		/// </summary>
		public string Next(string prefix)
		{
			byte[] bytes = new byte[65536];
			for (Stopwatch clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < 10; Thread.Sleep(1))
			{
				for (int nl; (nl = buffer.IndexOf('\n')) >= 0;)
				{
					string line = buffer.Substring(0, nl);
					buffer = buffer.Substring(nl + 1);
					if (line.StartsWith(prefix)) return line;
				}
				// One frame lets the plugin read the sent line and write its reply before the
				// socket is drained.
				Engine.RunFrames(1);
				while (tcp.GetStream().DataAvailable) buffer += Encoding.UTF8.GetString(bytes, 0, tcp.GetStream().Read(bytes, 0, bytes.Length));
			}
			// Throws after 10 seconds of wall time with no matching line.
			throw new TimeoutException("no line starting " + prefix);
		}

		public void Dispose() { tcp.Close(); }
	}

	[Fact]
	public void ClientSeesElementsInvokesAButtonAndSetsAToggle()
	{
		Assert.Contains("Listening on port 8891", fx.StartLog);
		Assert.Contains("Connection success!", fx.StartLog);
		Assert.DoesNotContain("Exception", fx.StartLog);
		// The listener is bound to the loopback address only.
		Assert.Equal(IPAddress.Loopback, ((IPEndPoint)fx.Listener.LocalEndpoint).Address);
		using (var c = new Client())
		{
			JObject e = Elements(c.Next("SENDELEMENTS:"));
			// Element JSON is compared in compact form, so property order and spacing matter.
			Assert.Equal("{\"Type\":\"text\",\"Values\":[\"1\",\"x\"]}", e["Test$score"].ToString(Formatting.None));
			Assert.Equal("{\"Type\":\"button\",\"ArgDescriptions\":[{\"Name\":\"count\",\"DefaultValue\":\"1\"}]}", e["Test$ok"].ToString(Formatting.None));
			Assert.Equal("{\"Type\":\"toggle\",\"CurrentValue\":false}", e["Test$flag"].ToString(Formatting.None));

			c.Send(Invoke("Test$ok", "5"));
			Assert.Equal("INVOKEACTIONSUCCESS:Test$ok", c.Next("INVOKEACTION"));
			Assert.Equal(new[] { "5" }, fx.Got);

			// The toggle value travels as the string "true". After success a fresh SENDELEMENTS
			// carries the new CurrentValue.
			c.Send(Invoke("Test$flag", "true"));
			Assert.Equal("INVOKEACTIONSUCCESS:Test$flag", c.Next("INVOKEACTION"));
			Assert.True(fx.Flag);
			Assert.True((bool)Elements(c.Next("SENDELEMENTS:"))["Test$flag"]["CurrentValue"]);
		}
	}

	[Fact]
	public void AFailingButtonRepliesWithItsException()
	{
		// Registered on the shared plugin, so it stays for later tests.
		DebugDaemonAPI.Button("Test", "fail", a => { throw new InvalidOperationException("boom"); });
		using (var c = new Client())
		{
			c.Send(Invoke("Test$fail"));
			// The failure reply carries the exception's type and message.
			Assert.StartsWith("INVOKEACTIONFAILURE:System.InvalidOperationException: boom", c.Next("INVOKEACTION"));
		}
	}

	// An unknown id, a toggle value that is no boolean and a line that is no JSON each go, once.
	[Fact]
	public void AnUnknownIdOrABadLineIsLoggedAndIgnored()
	{
		using (var c = new Client())
		{
			c.Send(Invoke("Test$nothing", "1"));
			c.Send(Invoke("Test$flag", "maybe"));
			c.Send("INVOKEACTION:{");
			c.Send(Invoke("Test$ok", "7"));
			// The three bad lines produce no INVOKEACTION reply, so the first one seen belongs to
			// the fourth line.
			Assert.Equal("INVOKEACTIONSUCCESS:Test$ok", c.Next("INVOKEACTION"));
			Assert.Contains("Could not find action with id=Test$nothing", World.Log.ToString());
		}
	}

	[Fact]
	public void QuickRegistrationsReachThePlugin()
	{
		string[] quick = null;
		// The first call registers the toggle and returns its default, true. After the client sets
		// it to false, the call at the end returns false.
		Assert.True(DebugDaemonAPI.QToggle("qt", true));
		// The null value is sent as the string "null".
		DebugDaemonAPI.QText("q", "hello", null);
		// Two arguments come out as "arg 0" and "arg 1", both with an empty default, under
		// category "Quick debug".
		DebugDaemonAPI.QButton("qb", a => quick = a, 2);
		using (var c = new Client())
		{
			JObject e = Elements(c.Next("SENDELEMENTS:"));
			Assert.Equal("[\"hello\",\"null\"]", e["Quick debug$q"]["Values"].ToString(Formatting.None));
			Assert.Equal("[{\"Name\":\"arg 0\",\"DefaultValue\":\"\"},{\"Name\":\"arg 1\",\"DefaultValue\":\"\"}]",
				e["Quick debug$qb"]["ArgDescriptions"].ToString(Formatting.None));
			Assert.True((bool)e["Quick debug$qt"]["CurrentValue"]);

			c.Send(Invoke("Quick debug$qb", "a", "b"));
			Assert.Equal("INVOKEACTIONSUCCESS:Quick debug$qb", c.Next("INVOKEACTION"));
			Assert.Equal(new[] { "a", "b" }, quick);

			c.Send(Invoke("Quick debug$qt", "false"));
			Assert.Equal("INVOKEACTIONSUCCESS:Quick debug$qt", c.Next("INVOKEACTION"));
			Assert.False(DebugDaemonAPI.QToggle("qt", true));
		}
	}

	[Fact]
	public void UsbDebuggingOffTurnsThePluginsObjectOff()
	{
		Assert.False(fx.OffUsb);
		Assert.False(fx.OffActive);
	}

	[Fact]
	public void TestResultsAndStatusReachTheClient()
	{
		using (var c = new Client())
		{
			// Drains the element list sent on connect before the test messages go out.
			c.Next("SENDELEMENTS:");
			// The dictionary goes out as a JSON object after "TESTRESULT:".
			fx.Plugin.SendTestResult(new Dictionary<string, string> { { "level", "3" } });
			Assert.Equal("TESTRESULT:{\"level\":\"3\"}", c.Next("TESTRESULT:"));
			// The status text follows "TESTSTATUS:" as it is, with no JSON.
			fx.Plugin.SendTestStatus("running");
			Assert.Equal("TESTSTATUS:running", c.Next("TESTSTATUS:"));
		}
	}
}
