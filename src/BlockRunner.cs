/*
 * Holds the F# source text and shared state used to run script blocks. A prelude opens FsHttp,
 * turns off its debug logs, declares a mutable timeout holder and a request-capture function, then
 * sets the global config. A regex picks NuGet package names and optional versions out of #r
 * directives. A case-insensitive dictionary and a lock object are shared by all callers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Companion;

internal static partial class BlockRunner {
  /// <summary>
  /// The %s slot is filled with two settings. The result reads "Config.update (fun c -&gt; { c with
  /// bufferResponseContent = true; httpCompletionOption = ...ResponseContentRead })", which makes
  /// FsHttp read the whole response body before returning.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly string responseGuardExpression = (PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(@"Config.update (fun c -> { c with %s })"))).Invoke("bufferResponseContent = true; httpCompletionOption = System.Net.Http.HttpCompletionOption.ResponseContentRead");

  /// <summary>
  /// The generated F# scans the loaded assemblies for a type Companion.RequestCapture that has a
  /// method captureRequest. If it finds one, each request is passed to that method by reflection
  /// and the result is cast back to HttpRequestMessage. If nothing is found, or any exception is
  /// thrown, the function falls back to id, so requests go through unchanged.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly FSharpList<string> captureRequestSourceLines = FSharpList<string>.Cons((PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(@"let %s : System.Net.Http.HttpRequestMessage -> System.Net.Http.HttpRequestMessage ="))).Invoke("__fsHttpStudioCaptureRequest"), FSharpList<string>.Cons(@"    try", FSharpList<string>.Cons(@"        System.AppDomain.CurrentDomain.GetAssemblies()", FSharpList<string>.Cons(@"        |> Array.tryPick (fun a ->", FSharpList<string>.Cons(@"            match a.GetType ""Companion.RequestCapture"" with", FSharpList<string>.Cons(@"            | null -> None", FSharpList<string>.Cons(@"            | t ->", FSharpList<string>.Cons(@"                match t.GetMethod ""captureRequest"" with", FSharpList<string>.Cons(@"                | null -> None", FSharpList<string>.Cons(@"                | m -> Some m)", FSharpList<string>.Cons(@"        |> function", FSharpList<string>.Cons(@"            | Some mi -> fun m -> mi.Invoke(null, [| box m |]) :?> System.Net.Http.HttpRequestMessage", FSharpList<string>.Cons(@"            | None -> id", FSharpList<string>.Cons(@"    with _ ->", FSharpList<string>.Cons(@"        id", FSharpList<string>.Empty)))))))))))))));

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly FSharpList<string> captureHelperLines = BlockRunner.hm;

  /// <summary>
  /// StringModule.Concat is F#'s String.concat, so the lines are joined with "\n" into one source
  /// string.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly string captureRequestSource = StringModule.Concat("\n", ((IEnumerable<string>)BlockRunner.hn));

  /// <summary>
  /// The order matters: FsHttp must be opened before FsHttp.Fsi and GlobalConfig are used. The
  /// timeout holder starts at 0.; the config is set by piping GlobalConfig.defaults through
  /// BlockRunner.responseReadingGuard.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly FSharpList<string> preludeSourceLines = FSharpList<string>.Cons("open FsHttp", FSharpList<string>.Cons("FsHttp.Fsi.disableDebugLogs()", FSharpList<string>.Cons((PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(@"let mutable %s = 0."))).Invoke("__fsHttpStudioAppliedTimeoutMs"), FSharpList<string>.Cons(BlockRunner.captureRequestDeclaration, FSharpList<string>.Cons((PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(@"GlobalConfig.set (GlobalConfig.defaults |> %s)"))).Invoke(BlockRunner.responseReadingGuard), FSharpList<string>.Empty)))));

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly FSharpList<string> preludeHelperLines = BlockRunner.ho;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly string preludeSource = StringModule.Concat("\n", ((IEnumerable<string>)BlockRunner.hp));

  /// <summary>
  /// Produces "let ``__fsHttpStudio_target`` = "; the double backticks make F# accept the name
  /// exactly as written.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly string targetBindingPrefix = (PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(@"let ``%s`` = "))).Invoke("__fsHttpStudio_target");

  /// <summary>
  /// For #r "nuget: Pkg, X" the pkg group is "Pkg" and ver is "X". Without a comma, ver is empty. A
  /// package name stops at a comma, quote or whitespace.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly Regex nugetReferenceRegex = new Regex(@"#r\s+""nuget:\s*(?<pkg>[^,""\s]+)\s*(?:,\s*(?<ver>[^"",\s]+))?", RegexOptions.Compiled);

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly object versionLock = new ();

  /// <summary>
  /// Keys compare with OrdinalIgnoreCase, so "Pkg" and "pkg" share one entry.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly Dictionary<string, BlockRunner.LoadedVersion> loadedVersions = new Dictionary<string, BlockRunner.LoadedVersion>(StringComparer.OrdinalIgnoreCase);

  /// <summary>
  /// Static int field that starts at 0 and is shared by every caller of the static class.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static int initState;
}
