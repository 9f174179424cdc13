// Stand-in for annex_validation.jar, the outside Java tool that the signer runs to validate files
// against a list of approved plans and to make a file's hash for its QR code. It prints the
// tool's banner line first, as the signer shows only what follows it. Then:
//   <list.pdf> <file>...  one line per file: is its name or its SHA-256 found in the list's text?
//   QR <file>             the file's name and SHA-256, the text its QR code would hold (no image).
// Paths may come with '\' separators, as the signer's file list gives them.
import java.io.File;
import java.nio.charset.StandardCharsets;
import java.nio.file.Files;
import java.security.MessageDigest;

public class AnnexValidation {
    public static void main(String[] args) throws Exception {
        System.out.println("## Invalid configuration in yaml file, masking functionality will be disabled.");
        if (args.length == 2 && args[0].equals("QR")) {
            File file = file(args[1]);
            try {
                System.out.println(file.getName() + " SHA-256: " + sha256(file));
            } catch (Exception e) {
                System.out.println("Unable to read " + args[1] + " for QR code generation: " + e);
            }
            return;
        }
        String list;
        try {
            list = new String(Files.readAllBytes(file(args[0]).toPath()), StandardCharsets.ISO_8859_1).toLowerCase();
        } catch (Exception e) {
            System.out.println("Unable to read the list of approved plans " + args[0] + ": " + e);
            return;
        }
        for (int i = 1; i < args.length; i++) {
            File file = file(args[i]);
            try {
                boolean found = list.contains(file.getName().toLowerCase()) || list.contains(sha256(file));
                System.out.println(file.getName() + (found ? " : found" : " : NOT found") + " in the list of approved plans");
            } catch (Exception e) {
                System.out.println("Unable to read " + args[i] + ": " + e);
            }
        }
    }

    private static File file(String path) {
        return new File(path.replace('\\', File.separatorChar));
    }

    private static String sha256(File file) throws Exception {
        StringBuilder hex = new StringBuilder();
        for (byte b : MessageDigest.getInstance("SHA-256").digest(Files.readAllBytes(file.toPath()))) {
            hex.append(String.format("%02x", b));
        }
        return hex.toString();
    }
}
