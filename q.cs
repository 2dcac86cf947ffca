using System; using System.Diagnostics; using System.Linq;
class Q { static void Main() {
  Console.WriteLine(string.Join(",", Process.GetProcessesByName("ACAD").Select(p=>p.Id)));
  foreach (var p in Process.GetProcesses()) if (p.ProcessName.Contains("ACAD") || p.ProcessName.Contains("sleep")) Console.WriteLine(p.Id+" name="+p.ProcessName);
}}
