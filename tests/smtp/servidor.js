// Local SMTP server for the tests: STARTTLS on port 587 with a certificate for localhost, a
// login checked against SMTP_USUARIO/SMTP_SENHA, each message saved as an .eml file in SMTP_PASTA.
// TLS 1.0 and old ciphers are allowed because Mono's SmtpClient speaks no newer TLS.
const fs = require('fs');
const path = require('path');
const { SMTPServer } = require('smtp-server');

const pasta = process.env.SMTP_PASTA || '/tmp/smtp-recebidos';
const usuarios = (process.env.SMTP_USUARIOS || 'vendas@exemplo.local:segredo,padrao@exemplo.local:segredo')
  .split(',').map(u => u.split(':'));
fs.mkdirSync(pasta, { recursive: true });

const servidor = new SMTPServer({
  key: fs.readFileSync(path.join(__dirname, 'chave.pem')),
  cert: fs.readFileSync(path.join(__dirname, 'certificado.pem')),
  minVersion: 'TLSv1',
  ciphers: 'DEFAULT:@SECLEVEL=0',
  authMethods: ['PLAIN', 'LOGIN'],
  onAuth(auth, sessao, retorno) {
    if (usuarios.some(([u, s]) => u === auth.username && s === auth.password)) {
      return retorno(null, { user: auth.username });
    }
    return retorno(new Error('Usuário ou senha inválidos'));
  },
  onData(fluxo, sessao, retorno) {
    const partes = [];
    fluxo.on('data', p => partes.push(p));
    fluxo.on('end', () => {
      const nome = Date.now() + '-' + Math.random().toString(36).slice(2) + '.eml';
      fs.writeFileSync(path.join(pasta, nome), Buffer.concat(partes));
      retorno();
    });
  }
});
servidor.listen(Number(process.env.SMTP_PORTA || 587), '127.0.0.1');
