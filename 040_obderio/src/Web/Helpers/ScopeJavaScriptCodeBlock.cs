/*
 * Brackets a JavaScript block with a using statement. Construction optionally adds an opening
 * statement and opens the block on the builder, and Dispose closes it, so nested scopes close in
 * reverse order.
 */
using System;

namespace obderio.Web.Helpers
{
    public class ScopeJavaScriptCodeBlock : IDisposable
    {
        JavaScriptBuilder JavaScriptBuilder { get; set; }

        public ScopeJavaScriptCodeBlock(JavaScriptBuilder javaScriptBuilder)
        {
            JavaScriptBuilder = javaScriptBuilder;
            JavaScriptBuilder.OpenBlock();
        }

        public ScopeJavaScriptCodeBlock(JavaScriptBuilder javaScriptBuilder, string openingStatement)
        {
            JavaScriptBuilder = javaScriptBuilder;
            JavaScriptBuilder.AddLine(openingStatement);
            JavaScriptBuilder.OpenBlock();
        }

        public void Dispose()
        {
            JavaScriptBuilder.CloseBlock();
        }
    }
}
