// Stand-in for the SharpDX.XInput 4.x library (XInput game pads), written from the program's calls.
// These machines have no XInput: no pad is ever connected in any slot, and reading or driving one
// fails with SharpDXException, as on a PC with no pad plugged in.
using System;

namespace SharpDX
{
    public class SharpDXException : Exception
    {
        public SharpDXException(string message) : base(message)
        {
        }
    }
}

namespace SharpDX.XInput
{
    public enum UserIndex
    {
        One = 0,
    }

    [Flags]
    public enum GamepadButtonFlags : short
    {
        None = 0,
    }

    public struct Gamepad
    {
        public short LeftThumbX;
        public short LeftThumbY;
        public short RightThumbX;
        public short RightThumbY;
    }

    public struct State
    {
        public Gamepad Gamepad;
    }

    public struct Vibration
    {
        public ushort LeftMotorSpeed;
        public ushort RightMotorSpeed;
    }

    public class Controller
    {
        private readonly UserIndex userIndex;

        public Controller(UserIndex userIndex)
        {
            this.userIndex = userIndex;
        }

        // No XInput runtime here, so no slot has a pad.
        public bool IsConnected => false;

        public State GetState()
        {
            throw NotConnected();
        }

        public void SetVibration(Vibration vibration)
        {
            throw NotConnected();
        }

        private SharpDXException NotConnected()
        {
            return new SharpDXException($"XInput: no controller connected in slot {userIndex}.");
        }
    }
}
