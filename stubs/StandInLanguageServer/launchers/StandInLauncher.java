/*
 * Stand-in for the jar files the Java-started language servers ship (the Eclipse equinox launcher
 * of jdtls, the lemminx uber jar): `java -jar` on it starts the stand-in language server
 * (stubs/StandInLanguageServer) found in the "standin" folder beside the jar or one level up,
 * passing its arguments on. The server inherits this process's standard streams, so the client
 * talks LSP with it over the java process's stdio.
 */
import java.io.File;
import java.util.ArrayList;
import java.util.Arrays;
import java.util.List;

public class StandInLauncher {
    public static void main(String[] args) throws Exception {
        File jar = new File(StandInLauncher.class.getProtectionDomain().getCodeSource().getLocation().toURI());
        File server = null;
        for (File dir = jar.getParentFile(); dir != null && server == null; dir = dir.getParentFile()) {
            File candidate = new File(new File(dir, "standin"), "StandInLanguageServer.dll");
            if (candidate.isFile())
                server = candidate;
        }
        if (server == null) {
            System.err.println("StandInLanguageServer.dll not found beside " + jar);
            System.exit(2);
        }

        List<String> command = new ArrayList<>(Arrays.asList("dotnet", server.getPath()));
        command.addAll(Arrays.asList(args));
        Process process = new ProcessBuilder(command).inheritIO().start();
        System.exit(process.waitFor());
    }
}
