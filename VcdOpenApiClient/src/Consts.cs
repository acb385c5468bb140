/*
 * Header names shared by the code that sets Accept and Content-Type on requests.
 */
namespace VcdOpenApiClient;

public class Consts
{
    public const string AcceptTitle = "Accept";
    public const string ContentTypeTitle = "Content-Type";
}
