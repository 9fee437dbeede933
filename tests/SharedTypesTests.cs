using System.Collections.Generic;
using System.Linq;
using EVLAVAN.HR.Email;
using EVLAVAN.HR.Email.SMTP;
using EVLAVAN.HR.WebCrawler.Core;
using Xunit;
using Xunit.Abstractions;

// The crawler, the installer and the database keep process-wide state; the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("EVLAVAN.HR.Tests.InstallerLast", "EVLAVAN.HR.Tests")]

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
            Assert.Equal(EVLAVAN.HR.WebCrawlerZ.LoginMethod.JSESSION, default(EVLAVAN.HR.WebCrawlerZ.LoginMethod));
            Assert.Equal(1, (int)EVLAVAN.HR.WebCrawlerZ.LoginMethod.DYWE);
        }
    }

    /// <summary>
    /// Once the installer has loaded System.Web, Mono answers the process's configuration from the web
    /// configuration, which hides the App.config that the BLL reads; so the installer's tests run last.
    /// </summary>
    public class InstallerLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        {
            return collections.OrderBy(c => c.DisplayName.EndsWith(nameof(InstallerTests)));
        }
    }
}
