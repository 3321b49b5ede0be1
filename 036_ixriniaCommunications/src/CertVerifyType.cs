/*
 * Three certificate verification choices: verify, skip verification, or verify and ask.
 */
namespace ixrinia.Communications
{
    public enum CertVerifyType
    {
        CertVerify = 0,
        CertDontVerify = 1,
        CertVerifyAndAsk = 2
    }
}
