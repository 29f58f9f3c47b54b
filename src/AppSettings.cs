/// <summary>
/// Keys of the settings kept in PlayerPrefs. The values are strings ("true"/"false", link and board
/// names) except BlobDetectionHue, a float.
/// </summary>
public static class AppSettings
{
    public const string FlipCameraSetting = "FlipCamera";
    public const string WaitForMobBobResponseCodes = "WaitForMobBobResponseCodes";
    public const string SkipConnectSetting = "SkipConnect";

    // "bluetooth" (classic module) or "btle"
    public const string BluetoothType = "BluetoothType";

    // Classic Bluetooth device last connected to
    public const string BluetoothDeviceName = "BluetoothDeviceName";

    // "bluno" or "hm10"
    public const string BTLEDevice = "BTLEDevice";
    public const string ScanOnlyDeviceService = "ScanOnlyDeviceService";

    public const string BlobDetectionHue = "BlobDetectionHue";
}
