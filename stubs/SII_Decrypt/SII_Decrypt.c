/*
 * Stand-in for the native save decrypter SII_Decrypt.dll (built as libSII_Decrypt.so, the name Mono
 * loads for it). It tells a save's format from its first bytes; it does not decrypt. So a plain-text
 * save (the game writes those when g_save_format is 2) is copied and read by the client, and an
 * encrypted one ends in failure. Paths may use backslashes, as on Windows.
 */
#include <stdio.h>
#include <string.h>

static FILE *open_path(const char *path)
{
    char local[4096];
    size_t i;
    for (i = 0; path[i] && i < sizeof local - 1; i++)
        local[i] = path[i] == '\\' ? '/' : path[i];
    local[i] = '\0';
    return fopen(local, "rb");
}

/* -1 unreadable, 1 plain text ("SiiN"), 2 encrypted ("ScsC"), 3 binary ("BSII"), 0 anything else */
int GetFileFormat(const char *path)
{
    char head[4];
    FILE *f = open_path(path);
    if (!f)
        return -1;
    size_t n = fread(head, 1, sizeof head, f);
    fclose(f);
    if (n < sizeof head)
        return 0;
    if (memcmp(head, "SiiN", 4) == 0)
        return 1;
    if (memcmp(head, "ScsC", 4) == 0)
        return 2;
    if (memcmp(head, "BSII", 4) == 0)
        return 3;
    return 0;
}

/* Decrypting is not done here: it answers failure and writes nothing. */
int DecryptAndDecodeFile(const char *input_file, const char *output_file)
{
    (void)input_file;
    (void)output_file;
    return 1;
}
