using log4net;
using System;
using System.IO.Ports;

namespace item.ControllerCore
{
    /// <summary>
    /// This Class implements the serial port for the Controller Communication
    /// </summary>
    public class SerialCom
    {
        /// <summary>
        ///  Serial Port object
        /// </summary>
        public SerialPort _serialPort;

        /// <summary>
        /// Name of the serial port
        /// </summary>
        public string PortName;

        /// <summary>
        /// Stays false until InitSerialPort succeeds. While false, every method does nothing and
        /// the read and write calls return 0.
        /// </summary>
        private bool active = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public SerialCom()
		{
        }

        /// <summary>
        /// Initialize the serial port
        /// </summary>
        public void InitSerialPort()
        {
            try
            {
                _serialPort = new SerialPort();
                active = true;
            }
            catch (Exception e)
            {
                active = false;
                throw e;
            }
        }

        /// <summary>
        /// Returning if the seriel port is connected.
        /// </summary>
        public bool Connected
        {
            // Checks active first because _serialPort is only created in InitSerialPort.
            get { return active ? _serialPort.IsOpen : false; }
        }

        /// <summary>
        /// Opens the serial port with the selected com port paramateres.
        /// </summary>
        /// <param name="portname">Name of the comport</param>
        public void Open(string portname)
        {
            // if this is not used, do nothing.
            if (!active)
                return;

            // Close any open coms port
            if (_serialPort.IsOpen)
                _serialPort.Close();

            // Get the port name
            PortName = portname;

            // Set the name, etc.
            _serialPort.PortName = PortName;
            // 9600 baud, 8 data bits, no parity, one stop bit, no handshake.
            _serialPort.BaudRate = 9600;
            _serialPort.Parity = Parity.None;
            _serialPort.DataBits = 8;
            _serialPort.StopBits = StopBits.One;
            _serialPort.Handshake  = Handshake.None;
            _serialPort.ReadTimeout = ControllerCore.TRANSMISSION_TIMEOUT;
            _serialPort.WriteTimeout = ControllerCore.TRANSMISSION_TIMEOUT;
            // ReadLine ends at CR and strips it; ReadFromSerialPort appends it again.
            _serialPort.NewLine = "\r";
            _serialPort.Open();
        }

        /// <summary>
        /// Closes the serial connection.
        /// </summary>
        public void Close()
        {
            // if this is not used, do nothing.
            if (!active)
                return;

            _serialPort.Close();
        }

        /// <summary>
        /// Reads data from the serial connection.
        /// </summary>
        /// <param name="data">Received data</param>
        /// <returns>length of received data</returns>
        public Int32 ReadFromSerialPort(ref string data)
        {
            Int32 retVal;

            // if this is not used, do nothing.
            if (!active)
                retVal =  0;
            else
            {
                try
                {
                    // read string from serial port
                    data = _serialPort.ReadLine();

                    // add CR
                    data += "\r";

                    // The returned length counts the re-added CR. On a timeout or any other error
                    // this returns 0 and leaves data unchanged.
                    retVal = data.Length;
                }
                catch (Exception)
                {
                    retVal = 0;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Write data to the serial port.
        /// </summary>
        /// <param name="data"></param>
        /// <returns>length of written data</returns>
        public Int32 WriteToSerialPort(string data)
        {
            Int32 retVal;

            // if this is not used, do nothing.
            if (!active)
                retVal = 0;
            else
            {
                try
                {
                    _serialPort.Write(data);

                    // Returns the character count of the string, or 0 if the write throws.
                    retVal = data.Length;
                }
                catch (Exception)
                {
                    retVal = 0;
                }
            }

            return retVal;
        }

        /// <summary>
        /// This function clears the data in the serial port.
        /// </summary>
        public void ClearConnection()
        {
            // if this is not used, do nothing.
            if (!active)
                return;

            try
            {
                // clear serial port
                string ch;
                // Discards lines until an empty one arrives. Usually the loop ends instead with
                // the read timeout exception, which is swallowed.
                do
                {
                    ch = _serialPort.ReadLine();

                } while (ch.Length > 0);
            }
            catch (Exception)
            {
            }
        }
    }
}
