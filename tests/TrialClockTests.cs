/*
 * Runs the trial clock against a fresh temporary folder and HKCU registry key for each test.
 * Helpers write DPAPI-protected "version|start ticks|last ticks" records straight into state.dat,
 * so a test can set a trial to any age. The tests cover the first start, one surviving copy,
 * expiry, a clock set back, damaged data, reuse of an earlier result and Advance.
 */
using Microsoft.Win32; using System; using System.IO; using System.Security.Cryptography; using System.Text; using Xunit;
namespace BSHidroCAD.Trial
{public sealed class TrialClockTests:IDisposable{readonly string folder=Path.Combine(Path.GetTempPath(),Guid.NewGuid().ToString("N")),registry=@"Software\BSHidroCADTests\"+Guid.NewGuid().ToString("N");readonly TrialClock clock;public TrialClockTests(){clock=new TrialClock(folder,registry);}
/// <summary>
/// Deletes the shared parent key, not only this test's subkey. False stops a missing key from
/// throwing.
/// </summary>
public void Dispose(){Registry.CurrentUser.DeleteSubKeyTree(@"Software\BSHidroCADTests",false);if(Directory.Exists(folder))Directory.Delete(folder,true);}
string StatePath=>Path.Combine(folder,"state.dat");
/// <summary>
/// Offsets are taken from now. For example, start 16 days and last zero gives a 16-day-old trial
/// last seen now. A negative last offset puts last-seen in the future.
/// </summary>
static byte[] Record(TimeSpan start,TimeSpan last){long n=DateTime.UtcNow.Ticks;return ProtectedData.Protect(Encoding.UTF8.GetBytes($"1|{n-start.Ticks}|{n-last.Ticks}"),Encoding.UTF8.GetBytes("BSHidroCAD-Trial15-v1"),DataProtectionScope.CurrentUser);}
void Store(byte[] data){Directory.CreateDirectory(folder);File.WriteAllBytes(StatePath,data);}
[Fact]public void FirstCheckStartsTrialInBothCopies(){Assert.True(clock.Check(true));Assert.EndsWith("Kalan: 15 gün",clock.Message);Assert.True(File.Exists(StatePath));using var k=Registry.CurrentUser.OpenSubKey(registry);Assert.IsType<byte[]>(k.GetValue("State"));}
/// <summary>
/// Only the registry copy exists, and 15 minus 13.2 leaves 1.8 days, which is expected to show as
/// 2.
/// </summary>
[Fact]public void OneCopyLeftDoesNotRestartTrial(){using(var k=Registry.CurrentUser.CreateSubKey(registry))k.SetValue("State",Record(TimeSpan.FromDays(13.2),TimeSpan.FromDays(13.2)),RegistryValueKind.Binary);Assert.True(clock.Check(true));Assert.EndsWith("Kalan: 2 gün",clock.Message);}
[Fact]public void ExpiredRecordFails(){Store(Record(TimeSpan.FromDays(16),TimeSpan.Zero));Assert.False(clock.Check(true));Assert.Contains("süresi doldu",clock.Message);}
[Fact]public void ClockSetBackFails(){Store(Record(TimeSpan.FromDays(1),TimeSpan.FromMinutes(-3)));Assert.False(clock.Check(true));Assert.Contains("saati geri alınmış",clock.Message);}
[Fact]public void DamagedRecordFails(){Store(new byte[]{1,2,3});Assert.False(clock.Check(true));Assert.StartsWith("Deneme doğrulanamadı",clock.Message);}
/// <summary>
/// The unforced check passes over the damaged file, so it must reuse the earlier pass.
/// </summary>
[Fact]public void PassIsReusedUnlessForced(){Assert.True(clock.Check(true));Store(new byte[]{1,2,3});Assert.True(clock.Check(false));Assert.False(clock.Check(true));}
[Fact]public void AdvanceStartsRecordAndRefusesLastBeforeStart(){var t=new DateTime(2026,1,1,0,0,0,DateTimeKind.Utc);var s=TrialState.Advance(null,t);Assert.Equal(t.Ticks,s.Start);Assert.Equal(t.Ticks,s.Last);Assert.Throws<InvalidOperationException>(()=>TrialState.Advance(new TrialState{Start=t.Ticks,Last=t.Ticks-1},t));}}}
