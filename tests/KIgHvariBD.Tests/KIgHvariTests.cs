namespace KIgHvariBD.Tests
{
    using System.Runtime.InteropServices;
    using Xunit;

    public class KIgHvariTests
    {
        [Fact]
        public void ACallBeforeSetAppserverIsACOMException()
        {
            Assert.Throws<COMException>(() => new KIgHvari().BuscarFechaServidor());
        }
    }
}
