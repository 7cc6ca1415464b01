/*
 * Turns command-line arguments into public settings that start at the defaults declared below.
 * Each recognized flag reads the argument after it as its value, except the IPv6 switch. A port or
 * timeout that fails to parse leaves that setting at its default.
 */
using System;

public class CommandParser {
	public CommandParser(string[] args) {
		for (int iArg = 0; iArg < args.Length; iArg++) {
			if (args[iArg] == "-z" || args[iArg] == "--zeus-server") {
				// A value flag given as the last argument makes args[iArg + 1] throw, and Main
				// reports that as an argument error.
				Ip = args[iArg + 1];
			} else if (args[iArg] == "-p" || args[iArg] == "--port") {
				ushort port;
				if (UInt16.TryParse(args[iArg+1], out port)) {
					Port = port;
				}
			} else if (args[iArg] == "-c" || args[iArg] == "--cert") {
				publicKey = args[iArg+1];
			} else if (args[iArg] == "-t" || args[iArg] == "--timeout") {
				int timeout;
				if (Int32.TryParse(args[iArg+1], out timeout)) {
					Timeout = timeout;
				}
			} else if (args[iArg] == "-n" || args[iArg] == "--no-ipv6") {
				SuppressIPv6 = true;
			}
		}
	}

	public const string AppId = "com.telrolin.healthcheck";
	public const int DefaultTimeout = 30000; // milliseconds
	public const string DefaultIp = "127.0.0.1";
	public const ushort DefaultPort = 24000;
	public const bool DefaultSuppressIPv6 = false;

	public string Ip = DefaultIp;
	public ushort Port = DefaultPort;
	public int Timeout = DefaultTimeout;
	public string publicKey = null;
	public bool SuppressIPv6 = DefaultSuppressIPv6;
}
