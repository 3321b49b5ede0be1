/*
 * Declares callbacks for assignments to an object property or a record element, and the token
 * kinds an expression parser classifies.
 */
using System;
using ixrinia.Utilities;
using ixrinia.Objects;

namespace ixrinia.Runtime
{
    public delegate void ObjectSetHandler(object obj, string propertyName);
    public delegate void RecordSetHandler(VRecord record, string elementName);

    /// <summary>
    /// Unknown is zero and the rest count up by one, so None is 1 and Error is 30, and any numeric
    /// use of a token changes if members are inserted or reordered.
    /// </summary>
    public enum ParserToken : int
    {
        Unknown = 0,
        None,
        Plus,
        Minus,
        Multiply,
        Divide,
        DivideInt,
        Modulus,
        Exponent,
        Concatenate,
        LeftParenthesis,
        RightParenthesis,
        Comma,
        Period,
        LogicalEquals,
        LessThan,
        LessThanOrEquals,
        GreaterThan,
        GreaterThanOrEquals,
        NotEquals,
        LogicalAnd,
        LogicalNot,
        LogicalOr,
        LogicalExclusiveOr,
        LogicalEquivalence,
        LogicalImputation,
        Like,
        /// <summary>
        /// Number, String and Identifier mark operand tokens, while the entries above them are
        /// operators and punctuation.
        /// </summary>
        Number,
        String,
        Identifier,
        Error
    }
}
