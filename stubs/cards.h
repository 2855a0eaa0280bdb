/* Stand-in helper (see README), shared by the driver stand-ins in stubs/: the card file named by
   GPU_STUB_CARDS is the simulated hardware, one card a line, '#' starting a comment, fields
   separated by '|'. It is read again at every call, as a live driver answers; no variable or no
   file means no cards. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define STUB_MAX_CARDS 64
#define STUB_MAX_VALUES 16

struct stub_card
{
    char name[256];
    long value[STUB_MAX_VALUES];
};

/* Fills cards with the lines of one vendor, in file order, and returns how many there are. */
static int stub_cards(const char *vendor, struct stub_card *cards)
{
    const char *path = getenv("GPU_STUB_CARDS");
    FILE *file = path ? fopen(path, "r") : NULL;
    char line[1024];
    int count = 0;
    if (!file)
        return 0;
    while (count < STUB_MAX_CARDS && fgets(line, sizeof line, file))
    {
        char *rest = line;
        line[strcspn(line, "#\r\n")] = 0;
        if (strcmp(strsep(&rest, "|"), vendor) != 0 || !rest)
            continue;
        memset(&cards[count], 0, sizeof cards[count]);
        snprintf(cards[count].name, sizeof cards[count].name, "%s", strsep(&rest, "|"));
        for (int i = 0; rest && i < STUB_MAX_VALUES; i++)
            cards[count].value[i] = strtol(strsep(&rest, "|"), NULL, 10);
        count++;
    }
    fclose(file);
    return count;
}

/* The card at a vendor's index, or NULL where the file holds no such card. */
static struct stub_card *stub_card(const char *vendor, long index)
{
    static struct stub_card cards[STUB_MAX_CARDS];
    return index >= 0 && index < stub_cards(vendor, cards) ? &cards[index] : NULL;
}
