/*
 * Stand-in for the game (Euro Truck Simulator 2 / American Truck Simulator), built as the two
 * executables eurotrucks2 and amtrucks, the process names the client looks for. It plays the
 * game's telemetry plug-in: given a file with one JSON frame a line, it writes each frame in turn
 * into the telemetry map file (TBTelemetry.json in $TMPDIR, else /tmp) at a fixed interval, then
 * stays running, as the game stays open, until it is stopped.
 *
 * usage: eurotrucks2 FRAMES_FILE [INTERVAL_MS]   (default interval 500 ms)
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

static int write_frame(const char *map, const char *frame)
{
    char tmp[4096 + 8];
    snprintf(tmp, sizeof tmp, "%s.tmp", map);
    FILE *f = fopen(tmp, "w");
    if (!f)
        return -1;
    fputs(frame, f);
    if (fclose(f) != 0)
        return -1;
    return rename(tmp, map);
}

int main(int argc, char **argv)
{
    if (argc < 2) {
        fprintf(stderr, "usage: %s FRAMES_FILE [INTERVAL_MS]\n", argv[0]);
        return 2;
    }
    FILE *frames = fopen(argv[1], "r");
    if (!frames) {
        perror(argv[1]);
        return 1;
    }
    long interval = argc > 2 ? atol(argv[2]) : 500;
    const char *dir = getenv("TMPDIR");
    char map[4096];
    snprintf(map, sizeof map, "%s/TBTelemetry.json", dir && *dir ? dir : "/tmp");

    char *line = NULL;
    size_t size = 0;
    while (getline(&line, &size, frames) > 0) {
        line[strcspn(line, "\r\n")] = '\0';
        if (line[0] == '\0')
            continue;
        if (write_frame(map, line) != 0)
            perror(map);
        usleep(interval * 1000);
    }
    free(line);
    fclose(frames);
    for (;;)
        pause();
}
