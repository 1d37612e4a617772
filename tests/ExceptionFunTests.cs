/*
 * Checks ExceptionFun through its results: unwrapping nested exceptions, pairing two string lists,
 * and finding, mapping and removing img tags whose source lies outside the library's own image
 * host.
 */
using System;
using Xunit;

namespace ElteTor.Aliexpress.Common.Utility.Tests
{
    public class ExceptionFunTests
    {
        [Fact]
        public void GetBaseExceptionGivesTheInnermost()
        {
            var inner = new ArgumentException("inner");
            Assert.Same(inner, ExceptionFun.GetBaseException(new Exception("outer", new InvalidOperationException("middle", inner))));
            Assert.Same(inner, ExceptionFun.GetBaseException(inner));
        }

        [Fact]
        public void CrossJoinJoinsEveryPairAndTrimsCommas()
        {
            // An empty left item gives just the right item, so pairing "" with "1" yields "1"
            // rather than ",1".
            Assert.Equal(new[] { "a,1", "a,2", "1", "2" }, ExceptionFun.CrossJoin(new[] { "a", "" }, new[] { "1", "2" }));
        }

        private const string Foreign = "<img src='http://x.example/A.png' alt=\"a\">";
        private const string Own = "<img src=\"http://hz00.i.aliimg.com/b.png\" alt=\"b\">";
        private const string Html = "<p>" + Foreign + "text" + Own + "</p>";

        [Fact]
        public void HtmlImagesOutsideTheOwnHostAreFoundAndRemoved()
        {
            // Single-quoted attributes come back double-quoted with the path's case kept, while
            // the dictionary below holds the source lower-cased.
            Assert.Equal(new[] { Foreign.Replace("'", "\""), Own }, ExceptionFun.GetHtmlImageFields(Html));

            var dict = ExceptionFun.GetHtmlImageFieldSrcDict(Html);
            Assert.Equal("http://x.example/a.png", Assert.Single(dict).Value);

            Assert.Equal("<p>text" + Own + "</p>", ExceptionFun.RepHtmlImageSrc(Html));
            // An img tag without a closing slash is removed up to its bracket, and the anchor
            // after it stays intact.
            Assert.Equal("<p><a href=\"y\">link</a></p>", ExceptionFun.RepHtmlImageSrc("<p><img src=\"http://x.example/c.png\"><a href=\"y\">link</a></p>"));
        }
    }
}
