/*
 * Checks that two calls to getHardwareString return the same string and that it starts with the
 * processor count and a semicolon.
 */
using System;
using Hardware_Scanner;
using Xunit;

namespace LibraryTests
{
    public class HardwareScannerTests
    {
        [Fact]
        public void TheHardwareStringIsStableAndStartsWithTheProcessorCount()
        {
            var hardware = HardwareScanner.getHardwareString();
            Assert.Equal(hardware, HardwareScanner.getHardwareString());
            Assert.StartsWith(Environment.ProcessorCount + ";", hardware);
        }
    }
}
