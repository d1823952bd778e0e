/*
 * Declares a COM-visible interface with one read-only string property and four parameterless
 * methods.
 */
using System.Runtime.InteropServices;

namespace Torlalor.JALNOTEC.RemotingHDS;

/// <summary>
/// COM clients identify the interface by this GUID, so changing it breaks existing callers.
/// </summary>
[Guid("D930EE42-F1A0-46C4-82A9-EC30CCFF33D6")]
[ComVisible(true)]
public interface IRemotingISS
{
	string HDString { get; }

	bool IsHDServiceRunning();

	bool StartHDService();

	bool DisplayMessage();

	void DeleteLogFile();
}
