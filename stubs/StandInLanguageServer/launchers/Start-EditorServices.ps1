<#
  Stand-in for PowerShell Editor Services' Start-EditorServices.ps1 (PSES can't be had here).
  Takes the start parameters of PowerShellServerProcessStarter (067), loads the stand-in language
  server (stubs/StandInLanguageServer, in the layout's "standin" folder) into this PowerShell
  process, as PSES is, and runs it on a new named pipe; the server writes the session details file
  (status, languageServicePipeName) the host polls, and this script ends when the host disconnects.
#>
param(
    [string] $HostName,
    [string] $HostProfileId,
    [string] $HostVersion,
    [string] $BundledModulesPath,
    [string] $LogLevel,
    [string] $LogPath,
    [string] $SessionDetailsPath,
    [string[]] $FeatureFlags = @(),
    [string[]] $AdditionalModules = @()
)

$ErrorActionPreference = 'Stop'

$server = Join-Path $PSScriptRoot '../../standin/StandInLanguageServer.dll'
if (-not (Test-Path $server)) {
    throw "Language server not found: $server"
}

$pipeName = 'PSES_' + [guid]::NewGuid().ToString('N').Substring(0, 16)
$log = Join-Path $LogPath 'StartEditorServices.log'
"$HostName $HostVersion ($HostProfileId): pipe $pipeName, log level $LogLevel, modules $($AdditionalModules -join ', ')" | Out-File -FilePath $log

Add-Type -Path $server
exit [StandInLanguageServer.Program]::Main(@('--pipe', $pipeName, '--session-file', $SessionDetailsPath))
