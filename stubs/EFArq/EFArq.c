/*
 * STAND-IN for EFArq.dll, the maker's native licence decoder, which can't be had.
 * Licenca.licenca(ref string t, string g) calls it to read the licence file g into t.
 * This stand-in always refuses: it leaves t as it is (empty), so no .LIC file yields a
 * licence and every print carries "Cópia não autorizada".
 */
int licenca(void **texto, const void *arquivo)
{
    (void)texto;
    (void)arquivo;
    return 0;
}
