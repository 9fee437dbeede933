using EVLAVAN.HR.Email;
using EVLAVAN.HR.Email.SMTP;
using EVLAVAN.HR.WebCrawler.Core;
using Xunit;

// The crawler, the installer and the database keep process-wide state; the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EVLAVAN.HR.Tests
{
    public class SharedTypesTests
    {
        [Fact]
        public void EnumsKeepTheirValues()
        {
            Assert.Equal(0, (int)default(ReceiveStep));
            Assert.Equal(ReceiveStep.Default, default(ReceiveStep));
            Assert.Equal(2, (int)ReceiveStep.Capa);
            Assert.Equal(8, (int)ReceiveStep.Finished);
            Assert.Equal(SendStep.Default, default(SendStep));
            Assert.Equal(7, (int)SendStep.Finished);
            Assert.Equal(ContentType.Auto, default(ContentType));
            Assert.Equal(3, (int)ContentType.File);
            Assert.Equal(2, (int)PostDataType.File);
            Assert.Equal(2, (int)ResultCookieType.CookieContainer);
            Assert.Equal(1, (int)ResultType.Byte);
        }
    }
}
