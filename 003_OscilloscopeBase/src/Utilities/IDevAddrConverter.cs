using System;

namespace OscilloscopeBase.Utilities
{
	/// <summary>
	/// デバイス名称(X)に対応したアドレス(n)を計算するインタフェース
	/// </summary>
	public interface IDevAddrConverter
	{
		//コントロールコードをDevice名称に変換する
		//RL000→B0000, RL01F→B1F0
		string AddressToBoolDevice(UInt32 addr);

		//コントロールコードをDevice名称に変換する
		//RD000→D0, RD200→D512
		string AddressToValueDevice(UInt32 addr);

		//ビットデバイス名称をコントロールコードに変換する
		//M0→RL000, M021→RL021
		UInt32 DeviceToAddress(string device);

		//指定した文字のデバイスが定義されているか
		bool IsLegalDeviceName(string deviceName);
	}
}
