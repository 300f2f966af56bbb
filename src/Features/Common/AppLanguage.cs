/*
 * The interface languages; their order matches the language list's items.
 */
namespace WpfApp1.Features.Common;

public enum AppLanguage
{
    Japanese,
    English
}
