/*
 * Pairs a firmware file path, or menu label, with its updater.
 */
namespace Jalsavo.FirmwareUpgrade.Devices;

public record class FirmwareCandidate(string FilePath, string ExecutablePath);
