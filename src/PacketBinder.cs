/*
 * PacketBinder has no members yet. ValueConvert turns a FuelTypes value into a byte: Gas becomes
 * 0x01 and Petrol 0x00. Any other value throws an ArgumentException that names the enum type and
 * the value.
 */
using D07.Models.Enums;
using SerialPortsUtils.BaseSerialPortAgent;
using System;


namespace D07.Client
{
    public class PacketBinder
    {

        public PacketBinder()
        {
            
        }

    }

    //实现值与字节的转换
    public class ValueConvert
    {
        public byte ToByte(FuelTypes value)
        {
            switch (value) {
                case FuelTypes.Gas:
                    return 0x01;
                case FuelTypes.Petrol:
                    return 0x00;
                default:
                    throw new ArgumentException("没有为" + typeof(FuelTypes) + "(" + value + ")指定对应的" + typeof(Byte) + "值");
            }
        }
    }

}
