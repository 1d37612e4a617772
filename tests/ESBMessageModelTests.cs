/*
 * Tests the ESB message model and the receiver extensions on HttpRequest, which read a POST body
 * as JSON and turn it into an entity, an entity array or an ESBMessageModel that wraps them.
 * PostRequest fakes the request by handing System.Web a preloaded body and a matching
 * Content-Length. The receiver tests run inside a separate AppDomain through InWebDomain. The two
 * sample bodies cover a single object with a source and a formatted date, and an array sent with a
 * single-quoted event key.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;
using ElteTor.Aliexpress.Common.Utility.ESBMQ;
using Xunit;

namespace ElteTor.Aliexpress.Common.Utility.Tests
{
    public class Order
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime When { get; set; }
    }

    /// <summary>
    /// Hands a POST body to System.Web as the server would.
    /// </summary>
    public class PostRequest : SimpleWorkerRequest
    {
        /// <summary>
        /// The UTF-8 bytes of the body, handed over whole as the preloaded entity.
        /// </summary>
        private readonly byte[] body;

        public PostRequest(string body)
            : base("/", Path.GetTempPath(), "esb.ashx", "", new StringWriter())
        {
            this.body = Encoding.UTF8.GetBytes(body);
        }

        public static HttpRequest Of(string body)
        {
            return new HttpContext(new PostRequest(body)).Request;
        }

        /// <summary>
        /// Runs a test in a domain of its own, as ASP.NET runs a handler in the web application's
        /// domain: once System.Web starts, Mono reads the settings of a web host, not App.config.
        /// </summary>
        public static void InWebDomain(CrossAppDomainDelegate test)
        {
            // The new domain copies this domain's setup, so it uses the same configuration file
            // and application base.
            AppDomain domain = AppDomain.CreateDomain("web", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(test);
            }
            finally
            {
                // Unloading in the finally block discards the domain, along with any settings it
                // loaded, even when the test throws.
                AppDomain.Unload(domain);
            }
        }

        public override string GetHttpVerbName() { return "POST"; }

        public override byte[] GetPreloadedEntityBody() { return body; }

        public override bool IsEntireEntityBodyIsPreloaded() { return true; }

        public override string GetKnownRequestHeader(int index)
        {
            // Content-Length reports the UTF-8 byte count rather than the character count, since a
            // body may hold non-ASCII text.
            return index == HeaderContentLength ? body.Length.ToString() : base.GetKnownRequestHeader(index);
        }
    }

    public class ESBMessageModelTests
    {
        /// <summary>
        /// One holds a single Order under data, with a date in yyyy/MM/dd HH:mm:ss. Many holds an
        /// array, with a single-quoted event key and no source.
        /// </summary>
        private const string One = "{\"event\":3,\"source\":\"shop\",\"data\":{\"Id\":5,\"Name\":\"a\",\"When\":\"2020/01/02 03:04:05\"}}";
        private const string Many = "{'event':4,\"data\":[{\"Id\":1},{\"Id\":2}]}";

        [Fact]
        public void ReceiversReadEntitiesAndModelsFromThePostBody()
        {
            PostRequest.InWebDomain(() =>
            {
                string content;
                Order order = PostRequest.Of(One).ReceiverESBUserEntity<Order>(out content, "yyyy/MM/dd HH:mm:ss");
                // The out parameter returns the raw body unchanged.
                Assert.Equal(One, content);
                Assert.Equal(5, order.Id);
                Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), order.When);

                Order[] orders = PostRequest.Of(Many).ReceiverESBUserEntityArray<Order>();
                Assert.Equal(new[] { 1, 2 }, Array.ConvertAll(orders, o => o.Id));

                // The model wraps the parsed Order in data, and the lowercase event key fills
                // Event.
                ESBMessageModel model = PostRequest.Of(One).ReceiverESBMessgeModel<Order>("yyyy/MM/dd HH:mm:ss");
                Assert.Equal(3, model.Event);
                Assert.Equal("shop", model.source);
                Assert.Equal("a", ((Order)model.data).Name);

                ESBMessageModel arrayModel = PostRequest.Of(Many).ReceiverESBMessgeArrayModel<Order>(out content);
                Assert.Equal(4, arrayModel.Event);
                Assert.Equal(2, ((Order[])arrayModel.data).Length);

                // ReceiverESBMessage returns the body text exactly as posted, without parsing it.
                Assert.Equal(Many, PostRequest.Of(Many).ReceiverESBMessage());
            });
        }

        [Fact]
        public void ReceiversGiveNullForAnEmptyBody()
        {
            PostRequest.InWebDomain(() =>
            {
                string content;
                // An empty body gives null from every receiver, and the content out parameter is
                // the empty string.
                Assert.Null(PostRequest.Of("").ReceiverESBUserEntity<Order>());
                Assert.Null(PostRequest.Of("").ReceiverESBUserEntityArray<Order>(out content));
                Assert.Equal("", content);
                Assert.Null(PostRequest.Of("").ReceiverESBMessgeModel<Order>(out content));
                Assert.Null(PostRequest.Of("").ReceiverESBMessgeArrayModel<Order>());
            });
        }

        [Fact]
        public void ToJsonPutsOneLowerCaseEventFirstAndParsesBack()
        {
            var model = new ESBMessageModel { Event = 3, source = "shop", data = new Order { Id = 7 } };

            string json = model.ToJson();

            // ToJson writes the event key in lower case as the first member, and no capitalized
            // Event key appears.
            Assert.StartsWith("{\"event\": 3,", json);
            Assert.DoesNotContain("\"Event\"", json);
            ESBMessageModel back = ESBMessageModel.GetMessageModel<Order>(json);
            Assert.Equal(3, back.Event);
            Assert.Equal("shop", back.source);
            Assert.Equal(7, ((Order)back.data).Id);
        }

        [Fact]
        public void GetMessageModelRenamesTheFirstEventKey()
        {
            // Only the first event key is renamed to Event, whether it is double- or
            // single-quoted, and it is rewritten with double quotes. A body without that key comes
            // back unchanged, and an empty string gives null.
            Assert.Equal("{\"Event\":1,'event':2}", ESBMessageModel.GetMessageModel("{\"event\":1,'event':2}"));
            Assert.Equal("{\"Event\":2}", ESBMessageModel.GetMessageModel("{'event':2}"));
            Assert.Equal("{\"other\":2}", ESBMessageModel.GetMessageModel("{\"other\":2}"));
            Assert.Null(ESBMessageModel.GetMessageModel(""));
        }

        [Fact]
        public void GettersGiveNullForContentThatDoesNotParse()
        {
            // Content that is not JSON, or that has the wrong shape, gives null instead of
            // throwing. Wrong shapes include an object where an array is expected and a message
            // with no data.
            Assert.Null(ESBMessageModel.GetMessageModel<Order>("not json"));
            Assert.Null(ESBMessageModel.GetMessageModelArray<Order>(One));
            Assert.Null(ESBMessageModel.GetUserEntityArray<Order>(One));
            Assert.Null(ESBMessageModel.GetUserEntity<Order>("{\"event\":1}"));
            // GetUserEntityArray and GetUserEntity read the data member of a full message, not the
            // message itself.
            Assert.Equal(2, ESBMessageModel.GetUserEntityArray<Order>(Many).Length);
            Assert.Equal(5, ESBMessageModel.GetUserEntity<Order>(One, "yyyy/MM/dd HH:mm:ss").Id);
        }
    }
}
